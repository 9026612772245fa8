/*
 * Exercises CopySolutionBinaries against solutions written into a temp folder. Each solution lists
 * a setup project first and then one C# or VC project. Each test writes the output files the task
 * should find, runs it through Execute, and compares the sorted file names that reached "dest".
 * The tests cover C# output with related files, two VC configurations, a setup project picked by
 * an empty Project name, and how missing outputs, projects and solutions are logged.
 */
using System;
using System.IO;
using RageBuildTasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test writes a small solution, its project and the project's outputs to a temp folder.
    /// </summary>
    public class CopySolutionBinariesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        private string m_folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Shared by every Execute call in one test, so messages from several runs collect in the
        /// same lists.
        /// </summary>
        private FakeBuildEngine m_engine = new FakeBuildEngine();

        public CopySolutionBinariesTests()
        {
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private void WriteFile(string name, string text)
        {
            string filename = Path.Combine(m_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllText(filename, text);
        }

        /// <summary>
        /// A solution holding a setup project and then the named project.
        /// </summary>
        private void WriteSolution(string projectName, string projectPath)
        {
            // The setup project comes first on purpose: the setup test passes an empty Project and
            // expects this first project to be used. Doubled braces in the format string give
            // literal braces around the GUIDs.
            WriteFile("Tools.sln",
                "Microsoft Visual Studio Solution File, Format Version 9.00\n" +
                "Project(\"{54435603-DBB4-11D2-8724-00A0C9A8B90C}\") = \"Setup\", \"Setup\\Setup.vdproj\", \"{11111111-0000-0000-0000-000000000000}\"\n" +
                "EndProject\n" +
                String.Format("Project(\"{{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}}\") = \"{0}\", \"{1}\", \"{{22222222-0000-0000-0000-000000000000}}\"\n", projectName, projectPath) +
                "EndProject\n");
        }

        private void WriteCSharpProject()
        {
            WriteSolution("Tool", "Tool\\Tool.csproj");
            // OutputPath is set only in the Release|AnyCPU group, so the output lands in
            // Tool/bin/Release.
            WriteFile("Tool/Tool.csproj",
                "<Project>\n" +
                "  <PropertyGroup>\n" +
                "    <OutputType>Exe</OutputType>\n" +
                "    <AssemblyName>Tool</AssemblyName>\n" +
                "  </PropertyGroup>\n" +
                "  <PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \">\n" +
                "    <OutputPath>bin/Release/</OutputPath>\n" +
                "  </PropertyGroup>\n" +
                "</Project>\n");
        }

        private void WriteVCProject()
        {
            WriteSolution("Game", "Game\\Game.vcproj");
            // The PS3 configuration resolves its output to ps3/Game_beta.elf under the solution
            // folder, through OutputDirectory and then $(OutDir) in the linker's OutputFile.
            // Debug|Win32 has no linker tool, and the Win32 test expects Game/Debug/Game.dll as
            // its output.
            WriteFile("Game/Game.vcproj",
                "<?xml version=\"1.0\" encoding=\"Windows-1252\"?>\n" +
                "<VisualStudioProject ProjectType=\"Visual C++\" Version=\"8.00\" Name=\"Game\">\n" +
                "  <Configurations>\n" +
                "    <Configuration Name=\"SN PS3 SNC Beta|Win32\" OutputDirectory=\"$(SolutionDir)ps3\" ConfigurationType=\"1\">\n" +
                "      <Tool Name=\"VCLinkerTool\" OutputFile=\"$(OutDir)\\$(ProjectName)_beta.elf\"/>\n" +
                "    </Configuration>\n" +
                "    <Configuration Name=\"Debug|Win32\" OutputDirectory=\"$(ProjectDir)$(ConfigurationName)\" ConfigurationType=\"2\"/>\n" +
                "  </Configurations>\n" +
                "</VisualStudioProject>\n");
        }

        private bool Execute(string project, string configuration, string renameDestFile)
        {
            CopySolutionBinaries task = new CopySolutionBinaries();
            task.BuildEngine = m_engine;
            task.Solution = Path.Combine(m_folder, "Tools.sln");
            task.Project = project;
            task.Configuration = configuration;
            task.RenameDestFile = renameDestFile;
            task.CopyDestFolder = Path.Combine(m_folder, "dest");
            // Every run through this helper copies debug files, which is how Tool.pdb and
            // Game_beta.map reach dest.
            task.CopyDebugFiles = true;
            return task.Execute();
        }

        private string[] CopiedFiles()
        {
            // GetFiles looks only at the top level of dest. An ordinal sort puts upper-case names
            // first, which fixes the order of the expected arrays.
            string[] names = Directory.GetFiles(Path.Combine(m_folder, "dest"));
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = Path.GetFileName(names[i]);
            }
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        [Fact]
        public void CopiesACSharpProjectsOutputWithItsRelatedFiles()
        {
            WriteCSharpProject();
            foreach (string name in new string[] { "Tool.exe", "Helper.dll", "Tool.exe.config", "Tool.pdb", "Helper.pdb", "notes.txt" })
            {
                WriteFile("Tool/bin/Release/" + name, name);
            }

            // The lower-case "tool" and "Any CPU" with a space still match Tool and AnyCPU.
            // Tool.exe is copied as Renamed.exe, while the .config, the .pdb files and Helper.dll
            // keep their names and notes.txt is left behind.
            Assert.True(Execute("tool", "Release|Any CPU", "Renamed"));
            Assert.Empty(m_engine.Errors);
            Assert.Equal(new string[] { "Helper.dll", "Helper.pdb", "Renamed.exe", "Tool.exe.config", "Tool.pdb" }, CopiedFiles());
            // The file content proves Renamed.exe is the copy of Tool.exe.
            Assert.Equal("Tool.exe", File.ReadAllText(Path.Combine(m_folder, "dest/Renamed.exe")));
        }

        [Fact]
        public void CopiesAPS3VCProjectsOutputFoundThroughTheConfigurationMapping()
        {
            WriteVCProject();
            WriteFile("ps3/Game_beta.elf", "elf");
            WriteFile("ps3/Game_beta.map", "map");
            WriteFile("ps3/Other.dll", "dll");

            // "PS3 SNC|Beta" must be mapped to the "SN PS3 SNC Beta|Win32" configuration. Only the
            // .elf and its .map are copied; Other.dll in the same folder is not.
            Assert.True(Execute("Game", "PS3 SNC|Beta", null));
            Assert.Empty(m_engine.Errors);
            Assert.Equal(new string[] { "Game_beta.elf", "Game_beta.map" }, CopiedFiles());
        }

        [Fact]
        public void CopiesAWin32VCProjectsDefaultOutputWithSiblingBinaries()
        {
            WriteVCProject();
            WriteFile("Game/Debug/Game.dll", "dll");
            WriteFile("Game/Debug/Extra.dll", "dll");
            WriteFile("Game/Debug/Module.pyd", "pyd");
            WriteFile("Game/Debug/Game.lib", "lib");

            // "Debug|Mixed Platforms" selects Debug|Win32, so the output folder is Game/Debug.
            // Sibling .dll and .pyd files come along, while Game.lib is left behind.
            Assert.True(Execute("Game", "Debug|Mixed Platforms", null));
            Assert.Empty(m_engine.Errors);
            Assert.Equal(new string[] { "Extra.dll", "Game.dll", "Module.pyd" }, CopiedFiles());
        }

        [Fact]
        public void CopiesASetupProjectsOutputForTheFirstProject()
        {
            // Tool.csproj is never written; with an empty Project name only the setup project is
            // used.
            WriteSolution("Tool", "Tool\\Tool.csproj");
            // The vdproj lists OutputFilename per configuration, after an "8:" prefix, relative to
            // the Setup folder, so Release resolves to Setup/Release/Setup.msi.
            WriteFile("Setup/Setup.vdproj",
                "\"DeployProject\"\n{\n" +
                "\"Configurations\"\n{\n" +
                "    \"Debug\"\n    {\n    \"OutputFilename\" = \"8:Debug/Setup.msi\"\n    }\n" +
                "    \"Release\"\n    {\n    \"OutputFilename\" = \"8:Release/Setup.msi\"\n    }\n" +
                "}\n}\n");
            WriteFile("Setup/Release/Setup.msi", "msi");

            Assert.True(Execute(String.Empty, "Release", "Installer"));
            Assert.Empty(m_engine.Errors);
            // RenameDestFile replaces the base name but keeps the .msi extension.
            Assert.Equal(new string[] { "Installer.msi" }, CopiedFiles());
        }

        [Fact]
        public void AMissingOutputIsAnErrorUnlessTheBuildContinuedOnError()
        {
            WriteCSharpProject();

            // Execute still returns true; the missing output only shows up as a logged error.
            Assert.True(Execute("Tool", "Release|AnyCPU", null));
            Assert.Contains("may have failed to compile", m_engine.Errors[0]);

            // A new engine keeps the first run's error out of this run's lists.
            m_engine = new FakeBuildEngine();
            CopySolutionBinaries task = new CopySolutionBinaries();
            task.BuildEngine = m_engine;
            task.Solution = Path.Combine(m_folder, "Tools.sln");
            task.Project = "Tool";
            task.Configuration = "Release|AnyCPU";
            task.CopyDestFolder = Path.Combine(m_folder, "dest");
            // With BuildContinuedOnError the same missing output is logged as a warning instead of
            // an error.
            task.BuildContinuedOnError = true;
            Assert.True(task.Execute());
            Assert.Empty(m_engine.Errors);
            Assert.Contains("does not exist", m_engine.Warnings[0]);
        }

        [Fact]
        public void AMissingProjectOrSolutionIsReported()
        {
            WriteCSharpProject();

            Assert.True(Execute("Absent", "Release|AnyCPU", null));
            // The error names the unknown project in single quotes.
            Assert.Contains("'Absent'", m_engine.Errors[0]);

            // Without the solution file the task warns and still returns true.
            File.Delete(Path.Combine(m_folder, "Tools.sln"));
            Assert.True(Execute("Tool", "Release|AnyCPU", null));
            Assert.Contains("does not exist", m_engine.Warnings[0]);
        }
    }
}
