/*
 * Tests AddToPerforce and RevertChangelist against a depot kept as text files under P4ROOT.
 * depot.txt lists files already in the depot, and opened.txt lists the files opened by the tasks.
 * Each test gets a fresh temp folder with a "p4root" subfolder, which the constructor points
 * P4ROOT at. Dispose clears P4ROOT and deletes the folder.
 */
using System;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using RageBuildTasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// AddToPerforce and RevertChangelist over the stand-in depot in P4ROOT. P4ROOT is set for the
    /// whole process, so these tests stay in one class, which runs them one at a time.
    /// </summary>
    public class PerforceTaskTests : IDisposable
    {
        private string m_folder = Directory.CreateTempSubdirectory().FullName;

        private string m_root;

        public PerforceTaskTests()
        {
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            m_root = Directory.CreateDirectory(Path.Combine(m_folder, "p4root")).FullName;
            Environment.SetEnvironmentVariable("P4ROOT", m_root);
        }

        public void Dispose()
        {
            // Cleared so no later test in the process sees a P4ROOT that points at a deleted
            // folder.
            Environment.SetEnvironmentVariable("P4ROOT", null);
            Directory.Delete(m_folder, true);
        }

        private string WriteFile(string name)
        {
            string filename = Path.Combine(m_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllText(filename, name);
            return filename;
        }

        [Fact]
        public void AddToPerforceOpensListedAndMatchingFilesAndSkipsDepotFiles()
        {
            // Parentheses in the name test that the task unescapes the %28 and %29 given below.
            string listed = WriteFile("listed (1).bin");
            string inDepot = WriteFile("src/depot.txt");
            string matched = WriteFile("src/sub/new.txt");
            WriteFile("src/other.cs");
            // Listing this file in depot.txt makes the task skip it as already in the depot.
            File.WriteAllLines(Path.Combine(m_root, "depot.txt"), new string[] { inDepot });

            FakeBuildEngine engine = new FakeBuildEngine();
            AddToPerforce task = new AddToPerforce();
            task.BuildEngine = engine;
            // MSBuild hands on a file matched by an item wildcard in its escaped form.
            task.Filenames = new ITaskItem[] { new TaskItem(listed.Replace("(", "%28").Replace(")", "%29")) };
            task.LocalDirectory = Path.Combine(m_folder, "src");
            task.FilePatterns = new ITaskItem[] { new TaskItem("*.txt") };

            Assert.True(task.Execute());
            // The counts trace as 2 added (the listed file and new.txt), 0 failed, and 1 skipped
            // (depot.txt).
            Assert.Contains("2 Added    0 Failed    1 Skipped.", engine.Messages);
            // opened.txt holds the unescaped listed file first, then the matched one.
            Assert.Equal(new string[] { listed, matched }, File.ReadAllLines(Path.Combine(m_root, "opened.txt")));
        }

        [Fact]
        public void AddToPerforceFailsWhenAnAddFails()
        {
            FakeBuildEngine engine = new FakeBuildEngine();
            AddToPerforce task = new AddToPerforce();
            task.BuildEngine = engine;
            // The file is never written, so the add fails.
            task.Filenames = new ITaskItem[] { new TaskItem(Path.Combine(m_folder, "missing.txt")) };

            Assert.False(task.Execute());
            Assert.Single(engine.Errors);
            // The single failure gives one error, a failed Execute, and a summary of 0 added, 1
            // failed, 0 skipped.
            Assert.Contains("0 Added    1 Failed    0 Skipped.", engine.Messages);
        }

        [Fact]
        public void RevertChangelistRevertsOpenedFilesAndFailsWithoutP4Root()
        {
            // This local file only shares a name with the depot's opened.txt under m_root.
            string opened = WriteFile("opened.txt");
            File.WriteAllLines(Path.Combine(m_root, "opened.txt"), new string[] { opened });

            RevertChangelist task = new RevertChangelist();
            task.BuildEngine = new FakeBuildEngine();
            Assert.True(task.Execute());
            // Reverting empties the depot's opened list and leaves the local file in place.
            Assert.Empty(File.ReadAllLines(Path.Combine(m_root, "opened.txt")));
            Assert.True(File.Exists(opened));

            Environment.SetEnvironmentVariable("P4ROOT", null);
            // Without P4ROOT the same task fails.
            Assert.False(task.Execute());
        }
    }
}
