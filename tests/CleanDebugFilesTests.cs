/*
 * Checks that CleanDebugFiles deletes .map, .cmpmap, .cmp and .pdb files in a folder and its
 * subfolders. It must keep a read-only .pdb and files of other types, and its Execute must fail
 * when Folder is empty.
 */
using System;
using System.IO;
using RageBuildTasks;
using Xunit;

namespace Tests
{
    public class CleanDebugFilesTests
    {
        [Fact]
        public void DeletesDebugFilesUnderFolderButKeepsReadOnlyAndOtherFiles()
        {
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            string folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            // One debug file sits at the top level and three in a subfolder, so the task must
            // search below Folder.
            string[] debugFiles = new string[] { "game.map", "sub/game.cmpmap", "sub/game.cmp", "sub/game.pdb" };
            foreach (string name in debugFiles)
            {
                File.WriteAllText(Path.Combine(folder, name), name);
            }
            string readOnly = Path.Combine(folder, "sub/locked.pdb");
            File.WriteAllText(readOnly, "locked");
            // A read-only debug file must survive, which the assert on readOnly checks.
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            string other = Path.Combine(folder, "game.exe");
            File.WriteAllText(other, "game");

            CleanDebugFiles task = new CleanDebugFiles();
            task.BuildEngine = new FakeBuildEngine();
            task.Folder = folder;

            Assert.True(task.Execute());
            foreach (string name in debugFiles)
            {
                Assert.False(File.Exists(Path.Combine(folder, name)));
            }
            Assert.True(File.Exists(readOnly));
            Assert.True(File.Exists(other));
            // The read-only flag is cleared first, because recursive Directory.Delete cannot
            // remove a read-only file on Windows.
            File.SetAttributes(readOnly, FileAttributes.Normal);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FailsWithoutAFolder()
        {
            CleanDebugFiles task = new CleanDebugFiles();
            task.BuildEngine = new FakeBuildEngine();
            task.Folder = String.Empty;

            // With an empty Folder no file is touched and Execute reports failure.
            Assert.False(task.Execute());
        }
    }
}
