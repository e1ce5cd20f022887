/*
 * Tests that call ProgressDialog and DirectoryFileName directly in this process. The first checks
 * that clicking the dialog's one button sets isAbortProgress. The second checks that the listing
 * methods return only the top-level folders and files of a tree from ProgramTests.MakeTree, and
 * deletes that tree afterward.
 */
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FileList.Tests
{
  /// <summary>
  /// 検索が頼る部品を、プログラム内から直接呼ぶテスト
  /// </summary>
  public class PartsTests
  {
    [Fact]
    public void CancelButtonSetsAbortFlag()
    {
      using (ProgressDialog dialog = new ProgressDialog())
      {
        dialog.Show();
        Assert.False(dialog.isAbortProgress);
        // Single() fails the test unless the dialog holds exactly one Button.
        dialog.Controls.OfType<Button>().Single().PerformClick();
        Assert.True(dialog.isAbortProgress);
      }
    }

    [Fact]
    public void DirectoryFileNameListsOnlyImmediateEntries()
    {
      string strTree = ProgramTests.MakeTree();
      try
      {
        DirectoryFileName findFiles = new DirectoryFileName();
        ArrayList folders = new ArrayList();
        ArrayList files = new ArrayList();
        Assert.Equal(2, findFiles.GetFolderNames(strTree, ref folders));
        // Folder order depends on the file system, so the names are sorted before comparing.
        Assert.Equal(new[] { "sub1", "sub2" }, folders.Cast<string>().OrderBy(s => s));
        Assert.Equal(1, findFiles.GetFileNames(strTree, ref files));
        Assert.Equal(new[] { "a.txt" }, files.Cast<string>());
      }
      finally
      {
        ProgramTests.DeleteTree(strTree);
      }
    }
  }
}
