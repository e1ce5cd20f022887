/*
 * Lists the immediate subfolder names or file names of one folder, leaving out entries that carry
 * the System attribute. Both methods append names only (not full paths) to the caller's list and
 * return the list's total `Count`. That total equals the number found only when the caller passes
 * an empty list, as `WinForm` does. An `UnauthorizedAccessException` ends the scan quietly,
 * keeping whatever was added before it; other exceptions reach the caller.
 */
using System;
using System.Collections;
using System.IO;

namespace FileList 
{
  /// <summary>
  /// フォルダ、ファイルを取得するクラス
  /// </summary>
  public class DirectoryFileName
  {
    /// <summary>
    /// 指定フォルダの下にあるフォルダを取得する
    /// </summary>
    /// <param name="p_strBase">検索を開始するフォルダ</param>
    /// <param name="p_strResult">フォルダ名を格納する配列</param>
    /// <returns>フォルダの数</returns>
    public int GetFolderNames(string p_strBase, ref ArrayList p_strResult)
    {
      // The folder's existence is not checked here; `WinForm` verifies the base folder before the
      // scan starts.
      DirectoryInfo dirBase = new DirectoryInfo(p_strBase);
      try
      {
        foreach (DirectoryInfo di in dirBase.GetDirectories())
        {
          // The full path is rebuilt by concatenation only to read the attributes; what goes into
          // the list is the bare name.
          string dir = p_strBase + Path.DirectorySeparatorChar + di.Name;
          FileAttributes attributes = File.GetAttributes(dir);
          // システムフォルダを除く
          if((attributes & FileAttributes.System) == 0)
          {
            p_strResult.Add(di.Name);
          }
        }
      }
      catch(UnauthorizedAccessException )
      {
      }
        // Returns the list's whole length, which includes any entries the caller put in
        // beforehand.
        return p_strResult.Count;
    }

    /// <summary>
    /// 指定フォルダのファイル名を取得する
    /// </summary>
    /// <param name="p_strFolder">検索フォルダ名</param>
    /// <param name="p_strResult">見つかったファイル名を入れる配列</param>
    /// <returns>発見したファイルの数</returns>
    public int GetFileNames(string p_strFolder, ref ArrayList p_strResult)
    {
      // Same pattern as `GetFolderNames`, but over files.
      DirectoryInfo folder = new DirectoryInfo(p_strFolder);
      try
      {
        foreach (FileInfo fi in folder.GetFiles())
        {
          string fl = p_strFolder + Path.DirectorySeparatorChar + fi.Name;
          FileAttributes attributes = File.GetAttributes(fl);
          // Hidden or read-only files are kept; only the System bit excludes a file.
          if((attributes & FileAttributes.System) == 0)
          {
            p_strResult.Add(fi.Name);
          }
        }
      }
      catch(UnauthorizedAccessException )
      {
      }
      return p_strResult.Count;
    }
  }
}
