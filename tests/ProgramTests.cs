/*
 * Runs the built FileList.exe under mono as a separate process, drives it with xdotool as a user
 * would, and checks the Shift_JIS list file it writes. Each test builds a temporary tree with
 * MakeTree and starts the program with a working folder and arguments. Its finally block kills the
 * process if it is still running and deletes the tree. Waits are bounded by one 30-second limit,
 * and keys go only to a window titled exactly FileListing after it has been activated.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

// 画面を操作するテストが互いのウィンドウに入力しないよう、順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileList.Tests
{
  /// <summary>
  /// ビルドした FileList.exe を Mono で起動し、利用者と同じように動かすテスト。
  /// X ディスプレイ (DISPLAY) とウィンドウマネージャが要る。
  /// </summary>
  public class ProgramTests
  {
    /// <summary>
    /// Shared limit for process exits, xdotool calls and window polling; WaitWindow polls every 200
    /// ms, so 30000 / 200 gives 150 attempts.
    /// </summary>
    private const int c_nWaitMilliseconds = 30000;

    /// <summary>
    /// テスト用のフォルダツリーを作り、検索するフォルダ (d1) を返す
    /// </summary>
    internal static string MakeTree()
    {
      // d1 sits inside a random folder so that output files can be written beside it, outside the
      // searched tree.
      string strTree = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "d1");
      Directory.CreateDirectory(Path.Combine(strTree, "sub1", "deep"));
      Directory.CreateDirectory(Path.Combine(strTree, "sub2"));
      File.WriteAllText(Path.Combine(strTree, "a.txt"), "");
      // The Japanese file name tests that the list is written in Shift_JIS.
      File.WriteAllText(Path.Combine(strTree, "sub1", "日本語.txt"), "");
      File.WriteAllText(Path.Combine(strTree, "sub1", "deep", "c.txt"), "");
      File.WriteAllText(Path.Combine(strTree, "sub2", "d.txt"), "");
      return strTree;
    }

    internal static void DeleteTree(string p_strTree)
    {
      // Deletes the random parent folder, which also removes any out.txt or hand.txt written
      // beside d1.
      Directory.Delete(Path.GetDirectoryName(p_strTree), true);
    }

    /// <summary>
    /// 一覧ファイルが検索フォルダのファイル、続いて各サブフォルダを深さ優先で並べているか調べる。
    /// サブフォルダ同士の順序はファイルシステム次第なので、どちらも認める。
    /// </summary>
    private static void AssertListing(string p_strFile)
    {
      char sep = Path.DirectorySeparatorChar;
      // Paths are relative and start with d1, and sub1's own file comes before the file in deep,
      // which gives the depth-first order.
      string[] sub1 = { "d1" + sep + "sub1" + sep + "日本語.txt", "d1" + sep + "sub1" + sep + "deep" + sep + "c.txt" };
      string[] sub2 = { "d1" + sep + "sub2" + sep + "d.txt" };
      string[] root = { "d1" + sep + "a.txt" };
      // The Japanese name only reads back correctly if the program wrote the file in Shift_JIS.
      string[] lines = File.ReadAllLines(p_strFile, Encoding.GetEncoding("Shift_JIS"));
      // On failure, the message shows the actual lines joined by " | ".
      Assert.True(lines.SequenceEqual(root.Concat(sub1).Concat(sub2)) || lines.SequenceEqual(root.Concat(sub2).Concat(sub1)),
                  string.Join(" | ", lines));
    }

    private static Process StartProgram(string p_strWorkFolder, params string[] p_strArgs)
    {
      // xunit はテストのアセンブリを影コピーするので、ビルド先のフォルダにある実行ファイルを使う
      string strExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileList.exe");
      // Each argument is wrapped in double quotes, giving for example mono "…/FileList.exe" "-l"
      // "…/d1" "…/out.txt", so a path with spaces stays one argument.
      ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ", new[] { strExe }.Concat(p_strArgs).Select(s => "\"" + s + "\"")));
      info.UseShellExecute = false;
      info.WorkingDirectory = p_strWorkFolder;
      return Process.Start(info);
    }

    private static string Xdotool(string p_strArgs)
    {
      ProcessStartInfo info = new ProcessStartInfo("xdotool", p_strArgs);
      info.UseShellExecute = false;
      // Output is captured so that callers get the window id or the geometry text.
      info.RedirectStandardOutput = true;
      using (Process p = Process.Start(info))
      {
        // ウィンドウマネージャがないと windowactivate --sync は戻らないので、時間で打ち切る
        if (!p.WaitForExit(c_nWaitMilliseconds))
        {
          p.Kill();
          throw new TimeoutException("xdotool " + p_strArgs);
        }
        return p.StandardOutput.ReadToEnd().Trim();
      }
    }

    /// <summary>
    /// 表示された FileListing のウィンドウを待ち、前面にする
    /// </summary>
    private static string WaitWindow(Process p_process)
    {
      for (int i = 0; i < c_nWaitMilliseconds / 200; i++)
      {
        Assert.False(p_process.HasExited, "the program ended before its window showed");
        // The pattern ^FileListing$ matches only that exact title; when nothing is found, the
        // first line is empty and the loop sleeps and retries.
        string strWindow = Xdotool("search --onlyvisible --name ^FileListing$").Split('\n')[0];
        if (strWindow.Length > 0)
        {
          // --sync waits until the window is active, so the keys sent next reach it.
          Xdotool("windowactivate --sync " + strWindow);
          return strWindow;
        }
        Thread.Sleep(200);
      }
      throw new TimeoutException("no FileListing window");
    }

    private static void Stop(Process p_process)
    {
      if (!p_process.HasExited)
      {
        p_process.Kill();
      }
      p_process.Dispose();
    }

    [Fact]
    public void UnattendedRunWritesListAndExits()
    {
      string strTree = MakeTree();
      string strOut = Path.Combine(Path.GetDirectoryName(strTree), "out.txt");
      // With -l, the folder and the output file, the program is expected to list the folder and
      // exit without user input.
      Process process = StartProgram(Path.GetDirectoryName(strTree), "-l", strTree, strOut);
      try
      {
        Assert.True(process.WaitForExit(c_nWaitMilliseconds), "the unattended run did not exit");
        AssertListing(strOut);
      }
      finally
      {
        Stop(process);
        DeleteTree(strTree);
      }
    }

    [Fact]
    public void ClosingWindowDuringUnattendedRunStillWritesList()
    {
      string strTree = MakeTree();
      // 空のフォルダを増やして、閉じる操作が検索中に届くようにする (一覧は変わらない)
      for (int i = 0; i < 1500; i++)
      {
        // The empty folders hold no files, so the expected listing stays the same.
        Directory.CreateDirectory(Path.Combine(strTree, "sub2", "empty" + i));
      }
      string strOut = Path.Combine(Path.GetDirectoryName(strTree), "out.txt");
      Process process = StartProgram(Path.GetDirectoryName(strTree), "-l", strTree, strOut);
      try
      {
        WaitWindow(process);
        // The close request arrives during the search, and the program must still exit with code 0
        // and write the complete list.
        Xdotool("key alt+F4");
        Assert.True(process.WaitForExit(c_nWaitMilliseconds), "the unattended run did not exit");
        Assert.Equal(0, process.ExitCode);
        AssertListing(strOut);
      }
      finally
      {
        Stop(process);
        DeleteTree(strTree);
      }
    }

    [Fact]
    public void WrongCommandLineShowsMessageThenExits()
    {
      string strTree = MakeTree();
      // Passing only the folder, without -l or an output file, is expected to bring up a
      // FileListing window that Return dismisses, after which the program must exit.
      Process process = StartProgram(strTree, strTree);
      try
      {
        WaitWindow(process);
        Xdotool("key Return");
        Assert.True(process.WaitForExit(c_nWaitMilliseconds), "the program did not exit after the message");
      }
      finally
      {
        Stop(process);
        DeleteTree(strTree);
      }
    }

    [Fact]
    public void ListingByHandSavesBareNameInCurrentFolderAndEndCloses()
    {
      string strTree = MakeTree();
      string strWork = Path.GetDirectoryName(strTree);
      string strOut = Path.Combine(strWork, "hand.txt");
      // With no arguments the form waits for input, and the working folder strWork is where the
      // bare name hand.txt must be saved.
      Process process = StartProgram(strWork);
      try
      {
        string strWindow = WaitWindow(process);
        // フォルダ名、(「...」を飛ばして) 保存ファイル名を入力し、Enter で検索開始
        Xdotool("type --delay 20 \"" + strTree + "\"");
        Xdotool("key Tab Tab");
        Xdotool("type --delay 20 hand.txt");
        Xdotool("key Return");
        // Waits until the file holds at least the 4 expected lines, or until 150 polls have
        // passed.
        for (int i = 0; i < c_nWaitMilliseconds / 200 && !(File.Exists(strOut) && File.ReadAllLines(strOut).Length >= 4); i++)
        {
          Thread.Sleep(200);
        }
        AssertListing(strOut);

        // 終了ボタンの位置 (設計時 480x395 の中の中心) を、拡大後のクライアント領域に合わせてクリックする
        string[] geometry = Xdotool("getwindowgeometry --shell " + strWindow).Split('\n');
        // --shell prints KEY=value lines, so Substring(6) skips "WIDTH=" and Substring(7) skips
        // "HEIGHT=".
        int nWidth = int.Parse(geometry.First(s => s.StartsWith("WIDTH=")).Substring(6));
        int nHeight = int.Parse(geometry.First(s => s.StartsWith("HEIGHT=")).Substring(7));
        // Clicks up to 10 times, waiting 3 seconds after each, in case a click is missed.
        for (int i = 0; i < 10 && !process.HasExited; i++)
        {
          // Multiplying before dividing keeps the integer scaling exact enough; for example, a
          // 960x790 window gives a click at 826, 742.
          Xdotool("mousemove --window " + strWindow + " " + nWidth * 413 / 480 + " " + nHeight * 371 / 395 + " click 1");
          process.WaitForExit(c_nWaitMilliseconds / 10);
        }
        Assert.True(process.HasExited, "終了 did not close the program");
      }
      finally
      {
        Stop(process);
        DeleteTree(strTree);
      }
    }
  }
}
