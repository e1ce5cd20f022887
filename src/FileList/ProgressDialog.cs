/*
 * Small modeless dialog that shows either a folder-count label or a progress bar, never both,
 * because the two occupy overlapping space. Its setters write straight to the controls, so they
 * must run on the thread that created the dialog; `WinForm` reaches them through `Invoke`. The
 * Cancel button only raises `fAborting`, which the worker polls through `isAbortProgress`.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FileList
{
	/// <summary>
	/// Summary description for ProgressDialog.
	/// </summary>
	public class ProgressDialog : Form
	{
    /// <summary>
    /// The `{0:}` placeholder has an empty format string, so `string.Format` prints the number in
    /// its default form.
    /// </summary>
    private const string c_strLabelCount = "フォルダ数 : {0:}";
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelCount;
		/// <summary>
		/// Starts false and is never reset, so each run must create a new dialog, as
		/// `WinForm.startListingFiles` does.
		/// </summary>
		private bool fAborting;

		private System.ComponentModel.Container components = null;

		public ProgressDialog()
		{
			//
			// Required for Windows Form Designer support
			//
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
      this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelCount = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.progressBar.Location = new System.Drawing.Point(16, 24);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(312, 24);
			this.progressBar.TabIndex = 0;
			this.progressBar.Click += new System.EventHandler(this.progressBar_Click);
			this.buttonCancel.Location = new System.Drawing.Point(120, 64);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(96, 24);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "中断(&S)";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.labelCount.Location = new System.Drawing.Point(112, 24);
			this.labelCount.Name = "labelCount";
			this.labelCount.Size = new System.Drawing.Size(112, 24);
			this.labelCount.TabIndex = 2;
			this.labelCount.Text = "フォルダ数 : {0,d}";
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(344, 104);
			this.ControlBox = false;
			this.Controls.Add(this.labelCount);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ファイルの一覧を作成しています。";
			this.ResumeLayout(false);

		}
		#endregion


    public string setTitleName { set{ this.Text = value; } }

    public int setProgressMin { set{ progressBar.Minimum = value; } }
    
    /// <summary>
    /// The progress bar requires Minimum ≤ Value ≤ Maximum, so the maximum must be set before
    /// values up to it are written.
    /// </summary>
    public int setProgressMax { set{ progressBar.Maximum = value; } }

    public int setProgressValue { set{ progressBar.Value = value; } }

    public bool isAbortProgress { get{return fAborting;} }

    /// <summary>
    /// Replaces the designer's placeholder text with the formatted count, for example `フォルダ数 : 42`.
    /// </summary>
    public int setFolderCount { set{ labelCount.Text = string.Format(c_strLabelCount, value); } }

    /// <summary>
    /// Used during the folder-collection phase, when the total is still unknown.
    /// </summary>
    public void enableCountLabel()
    {
      labelCount.Enabled = true;
      labelCount.Show();
      progressBar.Enabled = false;
      progressBar.Hide();
    }
    /// <summary>
    /// Used during the file phase, when the folder total gives the bar a known range.
    /// </summary>
    public void enableProgressBar()
    {
      labelCount.Enabled = false;
      labelCount.Hide();
      progressBar.Enabled = true;
      progressBar.Show();
    }

    private void progressBar_Click(object sender, System.EventArgs e)
    {
    }

    private void buttonCancel_Click(object sender, System.EventArgs e)
    {
      // The worker sees this flag on its next poll and stops between items, not immediately.
      fAborting = true;
      DialogResult = DialogResult.Abort;
    }
	}
}
