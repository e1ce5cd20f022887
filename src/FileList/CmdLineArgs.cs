/*
 * Collects the process's command-line arguments and checks them against four accepted shapes:
 * `SearchPath OutFile`, one option followed by both values, or two options followed by both
 * values, where the options are `-i` and `-l`. `getCmdLineArgs` must be called first. It copies
 * every argument after the program path into `m_listCmdLineArgs`, then dispatches on their count
 * to one `analyzeArgsN` method. The read-only properties then expose the flags, the search path
 * and the output name. With no arguments these keep the constructor defaults of `false` and empty
 * strings.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace FileList
{
	/// <summary>
	/// Summary description for CmdLineArgs.
	/// </summary>
	public class CmdLineArgs
	{
    /// <summary>
    ///  オプション文字列
    /// </summary>
    /// <remarks>コマンドライン引数オプション</remarks>
    private const string c_strOptionIconic = "-i";
    /// <summary>
    /// Options are compared to these values exactly, so `-I` or `-il` count as unknown and fail the
    /// parse.
    /// </summary>
    private const string c_strOptionListNone =  "-l";

    /// <summary>
    /// 最小化開始フラグ
    /// </summary>
    /// <remarks>ダイアログを最小化した状態で起動する。</remarks>
    private bool  m_fIconic;
    /// <summary>
    /// Set by `-l`; `WinForm` uses it to uncheck the list-display box.
    /// </summary>
    private bool m_fListNone;
    
    /// <summary>
    /// 検索開始フォルダ
    /// </summary>
    /// <remarks>ファイルの一覧を取得するフォルダ</remarks>
    private string  m_strSearchPath;
    
    /// <summary>
    /// 出力ファイル名
    /// </summary>
    private string  m_strOutFileName;

    /// <summary>
    /// argsの情報のままのコマンド列
    /// </summary>
    private ArrayList  m_listCmdLineArgs;


    // プロパティ
    public bool queryIconic { get { return m_fIconic; } }

    public bool queryListNone { get { return m_fListNone; } }

    public string querySearchPath { get { return m_strSearchPath;} }

    public string queryOutputFileName { get { return m_strOutFileName;} }

    /// <summary>
    /// Counts only the arguments after the program path; `WinForm` treats any value above 0 as a
    /// request for an automatic run.
    /// </summary>
    public int Count { get { return m_listCmdLineArgs.Count; } }

    public ArrayList queryArgumentList { get { return m_listCmdLineArgs; } }

      public CmdLineArgs()
      {
        m_fIconic = false;
        m_fListNone = false;
        m_strSearchPath = "";
        m_strOutFileName = "";
        m_listCmdLineArgs = new System.Collections.ArrayList();
      }


    /// <summary>
    /// アプリケーションのパラメータを取得し、分析する。
    /// </summary>
    /// <returns>
    ///   true : 解析成功
    ///   false : 解析失敗
    /// </returns>
    public bool getCmdLineArgs()
    {
      // アプリケーションのパラメータを全部取得する
      int  iArgIndex;
      // Starts at 1 because element 0 of `GetCommandLineArgs` is the program path, not a user
      // argument.
      for(iArgIndex = 1; iArgIndex < Environment.GetCommandLineArgs().Length; iArgIndex++)
      {
        m_listCmdLineArgs.Add(Environment.GetCommandLineArgs()[iArgIndex]);
      }
    
      // 解析開始
      return analyzeArgs();
    }

        private bool analyzeArgs()
        {
            bool fReturn = true;
            // Zero arguments return true with the defaults untouched. One argument, or five and
            // more, return false.
            switch (this.m_listCmdLineArgs.Count)
            {
                case 1:
                    fReturn = analyzeArgs1();
                    break;
                case 2:
                    fReturn = analyzeArgs2();
                    break;
                case 3:
                    fReturn = analyzeArgs3();
                    break;
                case 4:
                    fReturn = analyzeArgs4();
                    break;
                case 0:
                    break;
                default:
                    fReturn = false;
                    break;
            }
            return fReturn;
        }

    /// <summary>
    /// No accepted shape has a single value, so one argument is always a parse failure.
    /// </summary>
    private bool analyzeArgs1()
    {
      return false;
    }

    private bool analyzeArgs2()
    {
      string strFirst = (string)m_listCmdLineArgs[0];
      string strTemp  = strFirst.Substring(0,1);
	
      // A leading `-` marks an option, and any form with an option needs at least three values, so
      // two values must both be plain.
      if(strTemp == "-")
	{
	  return false;
	}
	
      m_strSearchPath = strFirst;
      m_strOutFileName = (string)(m_listCmdLineArgs[1]);
      return true;
    }    
	
    private bool analyzeArgs3()
    {
      string strFirst = (string)m_listCmdLineArgs[0];
      string strTemp  = strFirst.Substring(0,1);

      // Example: `-i C:\data out.txt` passes this check and the next one, then matches `-i`,
      // setting `m_fIconic`. `-x C:\data out.txt` passes both prefix checks but is rejected below
      // as an unknown option.
      if(strTemp != "-")
	{
	  return false;
	}
        
      string strSecond = (string)m_listCmdLineArgs[1];
      strTemp = strSecond.Substring(0,1);

      // The search path may not start with `-`, so `-i -l out.txt` is refused here rather than
      // taken as a path.
      if(strTemp == "-")
	{
	  return false;
	}

      if(strFirst == c_strOptionIconic)
	{
	  m_fIconic = true;
	}
      else if(strFirst == c_strOptionListNone)
      {
        m_fListNone = true;
      }
      else
      {
        return false;
      }
    
      m_strSearchPath  = strSecond;
      m_strOutFileName = (string)(m_listCmdLineArgs[2]);
      return true;
    }

    private bool analyzeArgs4()
    {
      string strFirst = (string)m_listCmdLineArgs[0];
      string strTemp  = strFirst.Substring(0,1);

      if(strTemp != "-")
	{
	  return false;
	}

      string strSecond = (string)m_listCmdLineArgs[1];
      strTemp = strSecond.Substring(0,1);
      
      if(strTemp != "-")
	{
	  return false;
	}

      // Both options are accepted in either order. `-l -i` sets both flags; `-i -i` also passes
      // but sets only `m_fIconic`.
      for(int i=0; i<2; i++)
	{
	  if((string)m_listCmdLineArgs[i] == c_strOptionIconic)
	    {
	      m_fIconic = true;
	    }
      else if((string)m_listCmdLineArgs[i] == c_strOptionListNone)
      {
        m_fListNone = true;
      }
      else
      {
        return false;
      }
      }

      // In this form the path and output name are taken without a leading-dash check.
      m_strSearchPath  = (string)m_listCmdLineArgs[2];
      m_strOutFileName = (string)m_listCmdLineArgs[3];
      return true;
    }
	}
}
