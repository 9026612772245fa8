namespace RageBuildTasks
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using RSG.Base.Command;

    /// <summary>
    /// Reads projects from a Visual Studio solution and the primary output from a VC project.
    /// Paths in these files may use '\' as a separator.
    /// </summary>
    public static class VisualStudioProjectParser
    {
        #region Constants
        /// <summary>
        /// A solution's project line: Project("{type}") = "Name", "relative\path.ext", "{guid}".
        /// </summary>
        private static readonly Regex m_projectLineRegex = new Regex("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"");
        #endregion // Constants

        #region Public Functions
        /// <summary>
        /// Finds the project named project (case-insensitive), or the first project when project is
        /// empty. projectType is its upper-case extension and projectFilename its full path.
        /// </summary>
        public static void DetermineProjectTypeAndFilename(string solution, string project, out string projectType,
            out string projectFilename, out rageStatus obStatus)
        {
            projectType = null;
            projectFilename = null;

            foreach (string line in File.ReadLines(solution))
            {
                Match match = m_projectLineRegex.Match(line);
                if (match.Success && (String.IsNullOrEmpty(project) || String.Equals(match.Groups[1].Value, project, StringComparison.OrdinalIgnoreCase)))
                {
                    projectFilename = ToFullPath(Path.GetDirectoryName(solution), match.Groups[2].Value);
                    projectType = Path.GetExtension(projectFilename).ToUpper();
                    obStatus = new rageStatus();
                    return;
                }
            }

            obStatus = new rageStatus(String.Format("The project '{0}' was not found in {1}.", project, solution));
        }

        /// <summary>
        /// Reads the primary output of the named configuration from a VS2005/2008 .vcproj: the
        /// linker's (or, for a static library, the librarian's) OutputFile, else
        /// $(OutDir)\$(ProjectName) with the extension of the configuration type. Returns the full
        /// path and sets targetExt to its extension.
        /// </summary>
        public static string GetOutputFilename(string solution, string projectFilename, string configuration, ref string targetExt,
            out rageStatus obStatus)
        {
            // VC project files are usually encoded in Windows-1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(projectFilename);
            }
            catch (Exception e)
            {
                obStatus = new rageStatus(e.Message);
                return null;
            }

            foreach (XmlElement configurationElement in document.SelectNodes("/VisualStudioProject/Configurations/Configuration"))
            {
                if (configurationElement.GetAttribute("Name") != configuration)
                {
                    continue;
                }

                string configurationType = configurationElement.GetAttribute("ConfigurationType");
                string toolName = (configurationType == "4") ? "VCLibrarianTool" : "VCLinkerTool";
                string outputFile = null;
                foreach (XmlElement toolElement in configurationElement.SelectNodes("Tool"))
                {
                    if (toolElement.GetAttribute("Name") == toolName)
                    {
                        outputFile = toolElement.GetAttribute("OutputFile");
                    }
                }
                if (String.IsNullOrEmpty(outputFile))
                {
                    switch (configurationType)
                    {
                        case "1":
                            outputFile = "$(OutDir)\\$(ProjectName).exe";
                            break;
                        case "2":
                            outputFile = "$(OutDir)\\$(ProjectName).dll";
                            break;
                        case "4":
                            outputFile = "$(OutDir)\\$(ProjectName).lib";
                            break;
                        default:
                            obStatus = new rageStatus(String.Format("The configuration '{0}' in {1} has no output file.", configuration, projectFilename));
                            return null;
                    }
                }

                string projectName = document.DocumentElement.GetAttribute("Name");
                if (String.IsNullOrEmpty(projectName))
                {
                    projectName = Path.GetFileNameWithoutExtension(projectFilename);
                }
                string[] configurationParts = configuration.Split('|');
                // $(OutDir) and $(IntDir) come first, so that the macros they hold are expanded too.
                string[][] macros = new string[][]
                {
                    new string[] { "$(OutDir)", configurationElement.GetAttribute("OutputDirectory") },
                    new string[] { "$(IntDir)", configurationElement.GetAttribute("IntermediateDirectory") },
                    new string[] { "$(SolutionDir)", Path.GetDirectoryName(Path.GetFullPath(solution)) + Path.DirectorySeparatorChar },
                    new string[] { "$(SolutionName)", Path.GetFileNameWithoutExtension(solution) },
                    new string[] { "$(ProjectDir)", Path.GetDirectoryName(Path.GetFullPath(projectFilename)) + Path.DirectorySeparatorChar },
                    new string[] { "$(ProjectName)", projectName },
                    new string[] { "$(ConfigurationName)", configurationParts[0] },
                    new string[] { "$(PlatformName)", configurationParts[configurationParts.Length - 1] }
                };
                string outputFilename = ToFullPath(Path.GetDirectoryName(projectFilename), ExpandMacros(outputFile, macros));
                targetExt = Path.GetExtension(outputFilename);
                obStatus = new rageStatus();
                return outputFilename;
            }

            obStatus = new rageStatus(String.Format("The configuration '{0}' was not found in {1}.", configuration, projectFilename));
            return null;
        }
        #endregion // Public Functions

        #region Private Functions
        private static string ExpandMacros(string text, string[][] macros)
        {
            foreach (string[] macro in macros)
            {
                text = text.Replace(macro[0], macro[1], StringComparison.OrdinalIgnoreCase);
            }
            return text;
        }

        /// <summary>
        /// Takes '\' as a separator and makes the path full, relative to folder.
        /// </summary>
        private static string ToFullPath(string folder, string path)
        {
            return Path.GetFullPath(Path.Combine(folder, path.Replace('\\', Path.DirectorySeparatorChar)));
        }
        #endregion // Private Functions
    }
}
