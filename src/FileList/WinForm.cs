/*
 * Main window that lists every non-system file under a chosen folder, shows the names in a list
 * box, writes them to a Shift_JIS text file, or both. `Load` copies the parsed command line into
 * the controls. If any arguments were given, the first `Activated` event starts the run, and the
 * application exits when it finishes. `startListingFiles` validates the inputs, then starts a
 * worker thread running `startSearchList`. That method first collects all folders recursively into
 * `m_listFolder`, then walks that list to gather file names. The worker reaches the UI through
 * `Invoke`-based helpers and polls the `ProgressDialog` cancel flag; the input controls and close
 * paths stay disabled until it finishes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

namespace FileList
{
  public class WinForm : Form
  {
    // デリゲート
    delegate void DelegateAddListItem(string p_String);
    /// <summary>
    /// These delegate types let each `SetProgress`/`Add` helper re-invoke itself on the UI thread
    /// with its argument.
    /// </summary>
    delegate void DelegateSetProgressString(string p_String);
    delegate void DelegatePanelBool(bool p_fEnable);
    delegate void DelegateSetProgressInt(int p_nMax);
    delegate void DelegateSetProgressStatus(int p_nStatus);
    // 引数格納用
    public System.Collections.ArrayList m_listCmdLineArgs;

    // 起動時の初期化、アクティブ処理完了かどうか
    private bool   m_fInitDialog;
    // 最小化で起動するかどうか
    private bool   m_fIconic;
    // 自動実行コマンドで起動されたか（終了後はExit）
    private bool   m_fCommandAuto;

    // プログレスダイアログ
    private  ProgressDialog   m_progDialog;
    
    private System.Windows.Forms.Button buttonStart;
    private System.Windows.Forms.Button buttonEnd;
    private System.Windows.Forms.ListBox listBoxFindFileList;
    private System.Windows.Forms.Button buttonSelectFolder;
    private System.Windows.Forms.TextBox textBoxFolderPath;
    private System.Windows.Forms.Button buttonSaveFile;
    private System.Windows.Forms.TextBox textBoxSave;
    private System.Windows.Forms.Label labelFolderPath;
    private System.Windows.Forms.Label labelSaveFile;
    private System.Windows.Forms.CheckBox checkBoxList;
    private System.Windows.Forms.CheckBox checkBoxSave;

    // アプリケーションで使用されるフォルダ名の並び
    private System.Collections.ArrayList m_listFolder;
    // ファイル名を取得するクラス
    private DirectoryFileName m_findFiles;

    private System.ComponentModel.Container components = null;

    public WinForm()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
          {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinForm));
      this.buttonStart = new System.Windows.Forms.Button();
      this.buttonEnd = new System.Windows.Forms.Button();
      this.listBoxFindFileList = new System.Windows.Forms.ListBox();
      this.buttonSelectFolder = new System.Windows.Forms.Button();
      this.textBoxFolderPath = new System.Windows.Forms.TextBox();
      this.buttonSaveFile = new System.Windows.Forms.Button();
      this.textBoxSave = new System.Windows.Forms.TextBox();
      this.labelFolderPath = new System.Windows.Forms.Label();
      this.labelSaveFile = new System.Windows.Forms.Label();
      this.checkBoxList = new System.Windows.Forms.CheckBox();
      this.checkBoxSave = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // buttonStart
      // 
      this.buttonStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonStart.Location = new System.Drawing.Point(330, 77);
      this.buttonStart.Name = "buttonStart";
      this.buttonStart.Size = new System.Drawing.Size(104, 24);
      this.buttonStart.TabIndex = 8;
      this.buttonStart.Text = "検索開始(&S)";
      this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
      // 
      // buttonEnd
      // 
      this.buttonEnd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonEnd.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonEnd.Location = new System.Drawing.Point(365, 359);
      this.buttonEnd.Name = "buttonEnd";
      this.buttonEnd.Size = new System.Drawing.Size(96, 24);
      this.buttonEnd.TabIndex = 10;
      this.buttonEnd.Text = "終了(&X)";
      this.buttonEnd.Click += new System.EventHandler(this.buttonEnd_Click);
      // 
      // listBoxFindFileList
      // 
      this.listBoxFindFileList.HorizontalScrollbar = true;
      this.listBoxFindFileList.ItemHeight = 12;
      this.listBoxFindFileList.Location = new System.Drawing.Point(16, 115);
      this.listBoxFindFileList.Name = "listBoxFindFileList";
      this.listBoxFindFileList.Size = new System.Drawing.Size(445, 232);
      this.listBoxFindFileList.TabIndex = 9;
      // 
      // buttonSelectFolder
      // 
      this.buttonSelectFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonSelectFolder.Location = new System.Drawing.Point(437, 16);
      this.buttonSelectFolder.Name = "buttonSelectFolder";
      this.buttonSelectFolder.Size = new System.Drawing.Size(24, 19);
      this.buttonSelectFolder.TabIndex = 2;
      this.buttonSelectFolder.Text = "...";
      this.buttonSelectFolder.Click += new System.EventHandler(this.buttonSelectFolder_Click);
      // 
      // textBoxFolderPath
      // 
      this.textBoxFolderPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.textBoxFolderPath.Location = new System.Drawing.Point(80, 16);
      this.textBoxFolderPath.Name = "textBoxFolderPath";
      this.textBoxFolderPath.Size = new System.Drawing.Size(354, 19);
      this.textBoxFolderPath.TabIndex = 1;
      // 
      // buttonSaveFile
      // 
      this.buttonSaveFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonSaveFile.Location = new System.Drawing.Point(437, 47);
      this.buttonSaveFile.Name = "buttonSaveFile";
      this.buttonSaveFile.Size = new System.Drawing.Size(24, 20);
      this.buttonSaveFile.TabIndex = 5;
      this.buttonSaveFile.Text = "...";
      this.buttonSaveFile.Click += new System.EventHandler(this.buttonSaveFile_Click);
      // 
      // textBoxSave
      // 
      this.textBoxSave.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.textBoxSave.Location = new System.Drawing.Point(80, 48);
      this.textBoxSave.Name = "textBoxSave";
      this.textBoxSave.Size = new System.Drawing.Size(354, 19);
      this.textBoxSave.TabIndex = 4;
      this.textBoxSave.TextChanged += new EventHandler(textChengedOutFile);
      // 
      // labelFolderPath
      // 
      this.labelFolderPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelFolderPath.Location = new System.Drawing.Point(16, 16);
      this.labelFolderPath.Name = "labelFolderPath";
      this.labelFolderPath.Size = new System.Drawing.Size(57, 19);
      this.labelFolderPath.TabIndex = 0;
      this.labelFolderPath.Text = "フォルダ名:";
      // 
      // labelSaveFile
      // 
      this.labelSaveFile.Location = new System.Drawing.Point(16, 48);
      this.labelSaveFile.Name = "labelSaveFile";
      this.labelSaveFile.Size = new System.Drawing.Size(57, 19);
      this.labelSaveFile.TabIndex = 3;
      this.labelSaveFile.Text = "リスト保存:";
      // 
      // checkBoxList
      // 
      this.checkBoxList.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxList.Location = new System.Drawing.Point(82, 78);
      this.checkBoxList.Name = "checkBoxList";
      this.checkBoxList.Size = new System.Drawing.Size(129, 17);
      this.checkBoxList.TabIndex = 6;
      this.checkBoxList.Text = "リストに表示(&L)";
      this.checkBoxList.CheckedChanged += new System.EventHandler(this.checkBoxList_CheckedChanged);
      // 
      // checkBoxSave
      // 
      this.checkBoxSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxSave.Location = new System.Drawing.Point(191, 77);
      this.checkBoxSave.Name = "checkBoxSave";
      this.checkBoxSave.Size = new System.Drawing.Size(124, 20);
      this.checkBoxSave.TabIndex = 7;
      this.checkBoxSave.Text = "ファイルに出力(&F)";
      this.checkBoxSave.CheckedChanged += new System.EventHandler(this.checkBoxSave_CheckedChanged);
      // 
      // WinForm
      // 
      this.AcceptButton = this.buttonStart;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
      this.ClientSize = new System.Drawing.Size(480, 395);
      this.Controls.Add(this.checkBoxSave);
      this.Controls.Add(this.checkBoxList);
      this.Controls.Add(this.labelSaveFile);
      this.Controls.Add(this.labelFolderPath);
      this.Controls.Add(this.textBoxSave);
      this.Controls.Add(this.textBoxFolderPath);
      this.Controls.Add(this.buttonSaveFile);
      this.Controls.Add(this.buttonSelectFolder);
      this.Controls.Add(this.listBoxFindFileList);
      this.Controls.Add(this.buttonEnd);
      this.Controls.Add(this.buttonStart);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "WinForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "FileListing";
      this.Load += new System.EventHandler(this.WinForm_Load);
      this.Activated += new System.EventHandler(this.WinForm_Activated);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WinForm_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] p_strArgs) 
    {
      // The form's own events drive everything; `Main`'s arguments are unused because
      // `CmdLineArgs` reads `Environment.GetCommandLineArgs` directly.
      Application.EnableVisualStyles();
      Application.Run(new WinForm());
    }

    /// <summary>
    /// ダイアログの初期化をおこなう。
    ///   コマンドライン引数を解析し、ダイアログに設定する
    /// </summary>
    /// <remarks>
    /// コマンドライン
    ///  SearchPath SaveFileName
    ///  option SearchPath SaveFileName
    ///  option option SearchPath SaveFileName
    /// - option
    ///   -i : Iconicで起動
    ///   -l : リストに表示しない
    /// - SearchPath
    ///   検索開始フォルダのパス
    /// - SaveFileName
    ///   出力ファイル名
    /// 説明
    ///  引数を指定した場合は即座に検索を開始し、終了後にExitする。
    ///
    /// 組み合わせ：
    ///   SearchPath SaveFileName         -> 0
    ///   -i SearchPath SaveFileName      -> 0
    ///   -l SearchPath SaveFileName      -> 0
    ///   -i -l SearchPath SaveFileName   -> 0
    ///
    ///   <Error Condition>
    ///   xx               : 引数が1個、または5個以上
    ///   xx               : SearchPath が"-"で始まる
    ///   xx               : オプションでない
    /// </remarks>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void WinForm_Load(object sender, System.EventArgs e)
    {
      CmdLineArgs cmdLineArgs = new CmdLineArgs();

      // コマンドライン解析
      if(!cmdLineArgs.getCmdLineArgs())
      {
        MessageBox.Show("コマンドライン引数に間違いがあります。", "FileListing", MessageBoxButtons.OK);
        Application.Exit();
      }
      // Any argument, even a rejected set, marks the run as automatic.
      if(cmdLineArgs.Count > 0)
      {
        // 自動実行開始するときはtrue
        m_fCommandAuto = true;
      }
      else
      {
        m_fCommandAuto = false;
      }
      // Setting this text fires `textChengedOutFile`, which checks `checkBoxSave` whenever a name
      // is present.
      textBoxFolderPath.Text = cmdLineArgs.querySearchPath;
      textBoxSave.Text = cmdLineArgs.queryOutputFileName;
      m_fIconic      = cmdLineArgs.queryIconic;
      
      if(cmdLineArgs.queryListNone)
      {
        // The change fires `checkBoxList_CheckedChanged`, so the list box visibility follows this
        // value.
        checkBoxList.Checked = false;
      }
      else
      {
        checkBoxList.Checked = true;
      }
      // Derived from the output name: an automatic run with a name writes a file, and an empty
      // name writes none.
      if(cmdLineArgs.queryOutputFileName.Length == 0)
      {
        checkBoxSave.Checked = false;
      }
      else
      {
        checkBoxSave.Checked = true;
      }

      // 開始ボタンの状態を設定
      buttonStart.Enabled = isStartButtonEnable();
      
      // WinForm_Activatedで初回のみ実行するフラグ
      m_fInitDialog = true;
    }

    /// <summary>
    /// Iconicの場合は最小化状態に
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void WinForm_Activated(object sender, System.EventArgs e)
    {
      // `Activated` fires on every refocus, so this flag from `Load` limits the minimise and
      // auto-start to the first activation.
      if(m_fInitDialog)
      {
        // Iconic
        if(m_fIconic)
        {
          this.WindowState = FormWindowState.Minimized;
        }
        if(m_fCommandAuto)
        {
          // Processes pending window messages, such as painting, so the window is fully shown
          // before the worker starts.
          Application.DoEvents();
          // 一覧の作成開始
          startListingFiles();
        }
        
        // 以降のWinForm_Activatedイベントでは実行しないフラグ
        m_fInitDialog = false;
      }
    }
    
    private void buttonEnd_Click(object sender, System.EventArgs e)
    {
      Application.Exit();
    }

    /// <summary>
    /// 検索中 (終了ボタンが使えない間) はタイトルバーなどからも閉じない
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void WinForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // `EnablePanelOperation` disables `buttonEnd` while the worker runs, so its state doubles as
      // the "busy" test for every close request.
      if(!buttonEnd.Enabled)
      {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// リストチェックボックスが押されたときの処理
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void checkBoxList_CheckedChanged(object sender, System.EventArgs e)
    {
      if(checkBoxList.Checked)
      {
        listBoxFindFileList.Visible = true;
      }
      else
      {
        listBoxFindFileList.Visible = false;
      }
    }

    /// <summary>
    /// ファイル出力チェックボックスが押されたときの処理
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void checkBoxSave_CheckedChanged(object sender, EventArgs e)
    {
      // Clearing the text fires `textChengedOutFile`, which only ever checks the box for non-empty
      // text, so this does not re-check it.
      if(!checkBoxSave.Checked)
      {
        textBoxSave.Text = "";
      }
      if(this.isStartButtonEnable())
      {
        buttonStart.Enabled = true;
      }
      else
      {
        buttonStart.Enabled = false;
      }
    }

    /// <summary>
    /// ファイル名が変更された時の処理
    ///   文字数が0より大きい時、チェックをつける。
    ///   ファイル名を削除した場合も発生する。
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void textChengedOutFile(object sender, System.EventArgs e)
    {
      // This handler never unchecks; emptying the name leaves the box as it was.
      if(textBoxSave.Text.Length > 0)
      {
        checkBoxSave.Checked = true;
      }
    }

    /// <summary>
    /// 一覧を作るフォルダを選択する。
    ///  最終決定はされない
    ///  
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void buttonSelectFolder_Click(object sender, System.EventArgs e)
    {
      FolderBrowserDialog folderDlg = new FolderBrowserDialog();
      // Pre-selects the current path so the browser opens there; an empty box leaves the dialog's
      // default.
      if(textBoxFolderPath.Text.Length > 0)
      {
        folderDlg.SelectedPath = textBoxFolderPath.Text;
      }
      folderDlg.RootFolder = Environment.SpecialFolder.Desktop;
      // フォルダを作ることはできない
      folderDlg.ShowNewFolderButton = false;
      folderDlg.Description = @"検索を開始するフォルダを指定してください。";
      if(folderDlg.ShowDialog() == DialogResult.OK)
      {
        textBoxFolderPath.Text = folderDlg.SelectedPath;
      }
      // Only enables the start button, never disables it, so an unchanged invalid state keeps its
      // previous button state.
      if(this.isStartButtonEnable())
      {
        buttonStart.Enabled = true;
        textBoxSave.Focus();
      }
    }

    /// <summary>
    /// ファイル一覧を保存するファイルの場所を指定する
    ///  入力された文書により、チェックボックスに値を入れる
    /// </summary>
    /// <param name="sender">送信者</param>
    /// <param name="e">その他のイベント引数</param>
    private void buttonSaveFile_Click(object sender, System.EventArgs e)
    {
      // ファイル保存ダイアログボックス設定
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      
      // 保存ファイル初期設定
      if(textBoxSave.Text.Length > 0 && textBoxSave.Text.IndexOfAny(Path.GetInvalidPathChars()) < 0)
      {
        // GetDirectoryName returns empty for a bare file name. A path containing invalid characters
        // would make it throw, so such a name sets no initial folder.
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(textBoxSave.Text);
      }
      saveFileDialog.FileName = "";
      saveFileDialog.Filter   = "テキストファイル(*.txt)|*.txt|すべてのファイル(*.*)|*.*";
      saveFileDialog.FilterIndex = 1;
      saveFileDialog.Title = "保存ファイル名を指定してください。";
      saveFileDialog.RestoreDirectory = true;
      // Overwrite is confirmed later, in `checkStartParameter`, where an automatic run can skip
      // the question.
      saveFileDialog.OverwritePrompt = false;
      saveFileDialog.CheckPathExists = true;

      // ファイルを指定したらOKとして文字を書くだけにする
      if(saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        textBoxSave.Text = saveFileDialog.FileName;
      }
      // 作成開始ボタンを設定
      if(this.isStartButtonEnable())
      {
        // Focus moves to Start so pressing Enter, which is the `AcceptButton`, begins the run.
        buttonStart.Enabled = true;
        buttonStart.Focus();
      }
    }

    /// <summary>
    /// 作成開始ボタンの状態を決める
    /// 　チェックがある場合はファイル名もいれているか調べる
    /// </summary>
    /// <returns>true : 使用可；false : 使用不可</returns>
    private bool isStartButtonEnable()
    {
      // Truth table: if saving is checked, both the folder and the file name must be non-empty.
      // Otherwise, only the folder must be non-empty.
      bool  fReturn = false;
      if(checkBoxSave.Checked)
      {
        if(textBoxFolderPath.Text.Length > 0 && textBoxSave.Text.Length > 0)
        {
          fReturn = true;
        }
      }
      else
      {
        if(textBoxFolderPath.Text.Length > 0)
        {
          fReturn = true;
        }
      }
      return fReturn;
    }

    /// <summary>
    /// Startボタンが押されたときの処理。フォルダ一覧の作成を開始する
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void buttonStart_Click(object sender, System.EventArgs e)
    {
      // ファイル一覧を作る
      startListingFiles();
    }

    /// <summary>
    /// ファイル一覧の作成を開始する
    /// スレッド作成
    /// </summary>
    private void startListingFiles()
    {
      // 開始に必要なパラメータのチェック
      if(!checkStartParameter())
      {
        // Nothing has been created yet, so an invalid input leaves the previous list and state
        // intact.
        return;
      }

      // バッファのクリア
      m_listFolder = new ArrayList();
      // Each run starts from a fresh folder list and an empty list box, so nothing carries over
      // from an earlier run.
      listBoxFindFileList.Items.Clear();

      m_findFiles = new DirectoryFileName();

      // プログレスダイアログの用意、大きさの決定
      m_progDialog = new ProgressDialog();
      // Owning the dialog keeps it in front of the main form while both are shown.
      m_progDialog.Owner = this;
      // The maximum is set later, once `GetFolderNameList` has counted the folders.
      m_progDialog.setProgressMin = 0;

      // スレッドの作成、開始
      Thread startThread = new Thread(new ThreadStart(startSearchList));
      // The scan runs off the UI thread so the window stays responsive; this method returns as
      // soon as the thread starts.
      startThread.Start();
    }

    /// <summary>
    /// スレッド終了時の処理
    /// コマンドラインからの起動の場合はExitする
    /// </summary>
    private void ThreadEnd()
    {
      // 自動実行ならExit
      if(m_fCommandAuto)
      {
        // Queued by `BeginInvoke` after `EnablePanelOperation(true)`, so `buttonEnd` is enabled
        // again and `WinForm_FormClosing` does not cancel this exit.
        Application.Exit();
      }
    }

    /// <summary>
    /// 開始に必要なパラメータのチェック
    ///   書き込みファイル名が入っていたらフォルダの存在と上書きをチェックする
    /// </summary>
    private bool checkStartParameter()
    {
      string strBaseFolder = textBoxFolderPath.Text;
      string strSaveFile   = textBoxSave.Text;


      // チェック中に他が変動することもないし、フォーカスは移らない
      if(!Directory.Exists(strBaseFolder))
      {
        // Checked first because every later step, and the worker, depends on this folder.
        MessageBox.Show(@"検索するフォルダが存在していません。", "FileListing", MessageBoxButtons.OK);
        return false;
      }

      // 名前がないならチェックしない
      if(strSaveFile.Length == 0)
      {
        // An empty name means no file output, so the remaining checks do not apply.
        return true;
      }

      // 使えない文字を含む名前はGetDirectoryNameが例外を出すので先に止める
      if(strSaveFile.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
      {
        MessageBox.Show(@"書き込みファイル名に使えない文字が含まれています。", "FileListing", MessageBoxButtons.OK);
        return false;
      }

      // 保存ファイルのフォルダが存在するかチェック
      string strFolder = Path.GetDirectoryName(strSaveFile);
      // フォルダを省略した場合は、カレントフォルダに設定
      if(strFolder.Length == 0)
      {
        // Example: `list.txt` has an empty directory part, so it becomes `<current
        // directory>\list.txt`. The box is updated so the worker writes to that exact path.
        strFolder = Directory.GetCurrentDirectory();
        strSaveFile = strFolder + Path.DirectorySeparatorChar + strSaveFile;
        textBoxSave.Text = strSaveFile;
      }

      if(!Directory.Exists(strFolder))
      {
        MessageBox.Show(@"書き込みファイルに指定したフォルダが存在していません。", "FileListing", MessageBoxButtons.OK);
        return false;
      }

      // 指定したファイルがあった場合は上書きOKかどうかのチェック
      if(File.Exists(strSaveFile))
      {
        // An automatic run overwrites without asking, so it never waits for a user.
        if(!m_fCommandAuto)
        {
          if(MessageBox.Show(@"ファイルが存在しています。上書きしてよろしいですか？"
                             , "FileListing", MessageBoxButtons.YesNo) == DialogResult.No)
          {
            return false;
          }
        }
      }
      return true;
    }
    
    /// <summary>
    ///  フォルダ名取得~ファイル名取得
    /// </summary>
    public void startSearchList()
    {
      // Read once at the start, so later edits cannot affect this run; the controls are disabled
      // just after anyway.
      string strBaseFolder = textBoxFolderPath.Text;
      string strSaveFile   = textBoxSave.Text;

      EnablePanelOperation(false);
      
      // プログレスダイアログの表示
      this.Invoke(new MethodInvoker(
                                    delegate(){
				      // The dialog was created on the UI thread, so it must be shown there; the
				      // worker only reaches it through `Invoke`.
				      m_progDialog.Show();
				      this.UseWaitCursor = true;
                                    }));
      
      // フォルダ名取得
      m_listFolder.Add(strBaseFolder);
      // After this, `m_listFolder` holds the base folder first, then every subfolder in
      // depth-first order.
      GetFolderNameList(strBaseFolder);
      // プログレスダイアログのバーの大きさを決める
      SetProgressMaxValue(m_listFolder.Count);
      
      // ファイルの書き込みスタート
      StreamWriter writeText = null;
      if(checkBoxSave.Checked)
      {
        // The second argument `false` truncates an existing file; the names are written as
        // Shift_JIS text.
        writeText = new StreamWriter(strSaveFile, false, Encoding.GetEncoding("Shift_JIS"));
      }
      
      // 検索開始フォルダの名称を決める(出力するファイル名につける)
      int nIndexBase = strBaseFolder.LastIndexOf(Path.DirectorySeparatorChar);
      // Example: `C:\data\work` gives index 7 and the prefix `work\`, which starts every output
      // line.
      string strBaseFolderName =  strBaseFolder.Substring(nIndexBase + 1) + Path.DirectorySeparatorChar;

      // ファイル名の取得
      createFileNameList(strBaseFolderName, strBaseFolder.Length, writeText);
      
      if(writeText != null)
      {
        writeText.Close();
      }

      this.Invoke(new MethodInvoker(
                                    delegate(){
				      // Disposed on the UI thread that owns it. The next run creates a new one in
				      // `startListingFiles`.
				      m_progDialog.Dispose();
				      this.UseWaitCursor = false;
                                    }));
      // Must come before `ThreadEnd`, so the close paths are open again when an automatic run
      // exits.
      EnablePanelOperation(true);
      
      this.BeginInvoke(new MethodInvoker(
                                         delegate(){
					   ThreadEnd();
                                         }));
    }

    /// <summary>
    /// フォルダ名取得メソッド
    ///  再帰的にフォルダを取得する
    /// </summary>
    /// <param name="p_strFolder">検索を開始するフォルダ名</param>
    public void GetFolderNameList(string p_strFolder)
    {
      ArrayList folders = new ArrayList();
      // `SetProgressFolderCount` shows the current `m_listFolder.Count`, not this argument, so
      // this call shows the count so far, which includes the base folder.
      SetProgressFolderCount(0);
      SetProgressTitle("フォルダを取得しています。");

      this.Invoke(new MethodInvoker(
                                    delegate(){
                                    m_progDialog.enableCountLabel();
                                    }));

      // フォルダの取得
      int nCount = m_findFiles.GetFolderNames(p_strFolder, ref folders);
      // A cancel returns from this level only. Each caller's loop checks the same flag on its next
      // pass and returns too, unwinding the whole recursion.
      for(int i = 0; i < nCount; i++)
      {
        // キャンセルされた場合
        if(m_progDialog.isAbortProgress)
        {
          return ;
        }
        
        // Each subfolder is added before its own children, giving parent-before-child order in
        // `m_listFolder`.
        string strFolder = p_strFolder + Path.DirectorySeparatorChar + (string)folders[i];
        m_listFolder.Add(strFolder);
        
        // 再帰的にフォルダを取得
        GetFolderNameList(strFolder);
        SetProgressFolderCount(m_listFolder.Count);
        Application.DoEvents();
      }
    }

    /// <summary>
    /// ファイル名を取得する
    /// </summary>
    /// <param name="p_strBaseFolder">検索基準フォルダ名</param>
    /// <param name="p_writeText">テキストファイルへの書き込みストリーム</param>
    public void createFileNameList(string p_strBaseFolder, int p_nBaseLength, StreamWriter p_writeText)
    {
      
	  // `i` runs from 0 to `Count` − 1 against the bar's range of 0 to `Count`, so the bar stops
	  // one step short of full.
	  for(int i = 0; i < m_listFolder.Count; i++)
      {
        string strWorkFolder;

        // プログレスバーに位置を示す
	    SetProgressStatus(i);
	    
        // フォルダで回していく
	    strWorkFolder = (string)(m_listFolder[i]);

	    // フォルダからファイル名を取得する
        if(getFileNameList(p_strBaseFolder, p_nBaseLength, strWorkFolder, p_writeText))
        {
          // 中断
          return ;
        }
      }
      // A cancel ends the walk at the first folder that still had a file to process; folders with
      // no files never check the flag.
      return ;
    }

    /// <summary>
    /// 指定したフォルダの中にあるファイル名を取得する
    /// </summary>
    /// <param name="p_strBaseFolder">検索基準フォルダ名</param>
    /// <param name="p_strFolder">検索フォルダ名</param>
    /// <param name="p_writeText">テキストファイルへの書き込みストリーム</param>
    /// <returns> Cancelのときtrue、それ以外false</returns>
    public bool getFileNameList(string p_strBaseFolder, int p_nBaseLength, string p_strFolder, StreamWriter p_writeText)
    {
      bool fReturn = false;
      // Title and bar mode are set again for every folder, costing two cross-thread calls each
      // time.
      SetProgressTitle("ファイル名を取得しています。");
      this.Invoke(new MethodInvoker(
                                    delegate(){
                                    m_progDialog.enableProgressBar();
                                    }));

      ArrayList files = new ArrayList();
      // ファイルを取得
      int fileCount = m_findFiles.GetFileNames(p_strFolder, ref files);
      
      // 名称を作る
      string strMiddleFolder;
      // Example: with base `C:\data\work`, which has length 12, the folder `C:\data\work\sub\a`
      // gives `Substring(13)` = `sub\a`, so `x.txt` is listed as `work\sub\a\x.txt`. The base
      // folder itself has equal length and gets an empty middle part: `work\x.txt`.
      int nIndexFolder = p_strFolder.Length;
      if(p_nBaseLength < nIndexFolder)
      {
        strMiddleFolder = p_strFolder.Substring(p_nBaseLength + 1) + Path.DirectorySeparatorChar;
      }
      else
      {
        strMiddleFolder = "";
      }

      // ファイルの数分だけ名称を作る
      for(int i = 0; i < fileCount; i++)
      {
        // Checked before each file, so a cancel stops within the current folder, leaving earlier
        // lines already written.
        if(m_progDialog.isAbortProgress)
        {
          fReturn = true;
          break;
        }
        
        string strWriteFile = p_strBaseFolder + strMiddleFolder + (string)files[i];

        // リストに表示をする場合のみリストを書く。ファイル出力を書くときは別とする
        if(checkBoxList.Checked)
        {
        // リストボックスに文言を書く
        AddListItem(strWriteFile);
        }

        // ファイルを出力するならファイルに書く
        if(p_writeText != null)
        {
          // Lines go into the writer's buffer; `startSearchList` closes the writer after the walk,
          // which flushes them.
          p_writeText.WriteLine(strWriteFile);
        }
        Application.DoEvents();
      }
      return fReturn;
    }


    /* スレッドのデリゲート用メソッドの実装 */
    /// <summary>
    /// リストボックスに値を書き込む
    /// </summary>
    /// <param name="p_sFileName">取得したファイル名称</param>
    private void AddListItem(string p_sFileName)
    {
      // `m_progDialog` was created on the UI thread, so its `InvokeRequired` matches the form's;
      // the call is marshalled through the form.
      if (m_progDialog.InvokeRequired)
      {
        DelegateAddListItem d = new DelegateAddListItem(AddListItem);
        object[] param = {p_sFileName};
        this.Invoke(d, param);
      }
      else
      {
        listBoxFindFileList.Items.Add(p_sFileName);
      }
    }

    /// <summary>
    /// ダイアログパネルを操作できるようにする。
    /// </summary>
    /// <param name="p_fEnable">true : 有効、false : 無効</param>
    private void EnablePanelOperation(bool p_fEnable)
    {
      // Runs once from the worker to lock the inputs at the start, and once to unlock them at the
      // end.
      if (this.InvokeRequired)
      {
        DelegatePanelBool d = new DelegatePanelBool(EnablePanelOperation);
        object[] param = {p_fEnable};
        this.Invoke(d, param); 
      }
      else
      {
        textBoxFolderPath.Enabled = p_fEnable;
        buttonSelectFolder.Enabled = p_fEnable;
        textBoxSave.Enabled = p_fEnable;
        buttonSaveFile.Enabled = p_fEnable;
        checkBoxList.Enabled = p_fEnable;
        checkBoxSave.Enabled = p_fEnable;

        // Start is re-enabled unconditionally here, whatever `isStartButtonEnable` would say.
        buttonStart.Enabled = p_fEnable;
        // The end button is disabled as well, so the form cannot be closed by it (nor, through
        // WinForm_FormClosing, by the title bar) while the worker thread is still writing.
        buttonEnd.Enabled = p_fEnable;
      }
    }

    /// <summary>
    /// プログレスバーのMAX値をセットする。
    /// </summary>
    /// <param name="p_nMax">件数</param>
    private void SetProgressMaxValue(int p_nMax)
    {
      if (m_progDialog.InvokeRequired)
      {
        DelegateSetProgressInt d = new DelegateSetProgressInt(SetProgressMaxValue);
        object[] param = {p_nMax};
        this.Invoke(d, param);
      }
      else
      {
        // Marshalled because the progress bar may only be touched from the thread that created the
        // dialog.
        m_progDialog.setProgressMax = p_nMax;
        }
    }

    /// <summary>
    /// プログレスダイアログのタイトル名を設定する
    /// </summary>
    /// <param name="p_sTitle"></param>
    private void SetProgressTitle(string p_sTitle)
    {
      if (m_progDialog.InvokeRequired)
      {
        DelegateSetProgressString  d = new DelegateSetProgressString(SetProgressTitle);
        object[] param = {p_sTitle};
        this.Invoke(d, param);
      }
      else
      {
        m_progDialog.setTitleName = p_sTitle;
      }
    }

    /// <summary>
    /// プログレスダイアログのフォルダ数を設定する
    /// </summary>
    /// <param name="p_nCount">フォルダ数</param>
    private void SetProgressFolderCount(int p_nCount)
    {
      if (m_progDialog.InvokeRequired)
      {
        DelegateSetProgressInt d = new DelegateSetProgressInt(SetProgressFolderCount);
        object[] param = {p_nCount};
        this.Invoke(d, param);
      }
      else
      {
        // Reads `m_listFolder.Count` directly; the parameter only travels through the re-invoke.
        m_progDialog.setFolderCount = m_listFolder.Count;
      }
    }
    /// <summary>
    /// プログレスダイアログの状態を設定する
    /// </summary>
    /// <param name="p_nStatus">設定する状態</param>
    private void SetProgressStatus(int p_nStatus)
    {
      if (m_progDialog.InvokeRequired)
      {
        DelegateSetProgressStatus d = new DelegateSetProgressStatus(SetProgressStatus);
        object[] param = {p_nStatus};
        this.Invoke(d, param);
      }
      else
      {
        // Values come from `createFileNameList`'s index, so they stay within the 0 to `Count`
        // range set earlier.
        m_progDialog.setProgressValue = p_nStatus;
      }
    }

  }
}
