namespace RageBuildTasks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Build.Utilities;

    /// <summary>
    /// The helpers the tasks share: log titles and file names, environment lookups and the
    /// solution file.
    /// </summary>
    public abstract class RageTaskBase : Task
    {
        #region Protected Functions
        /// <summary>
        /// Joins the non-empty parts with " - ".
        /// </summary>
        protected string BuildLogTitle(params string[] parts)
        {
            return String.Join(" - ", NonEmpty(parts));
        }

        /// <summary>
        /// Joins the non-empty parts with "_", makes each character a file name cannot hold (and
        /// '|') a '_', and adds ".html".
        /// </summary>
        protected string BuildLogFileName(string ccnetProject, string part1, string part2, string part3, string part4)
        {
            string filename = String.Join("_", NonEmpty(new string[] { ccnetProject, part1, part2, part3, part4 }));
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(invalidChar, '_');
            }
            return filename.Replace('|', '_') + ".html";
        }

        /// <summary>
        /// Returns null when the variable is not set.
        /// </summary>
        protected string GetMsBuildEnvironmentVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        /// <summary>
        /// Writes the full path back to solutionFilename. Returns false when the file does not
        /// exist; otherwise reads the version from the "Format Version" header line.
        /// </summary>
        protected bool GetSolutionFilename(ref string solutionFilename, out SolutionVersion solutionVersion)
        {
            solutionVersion = SolutionVersion.Unknown;
            solutionFilename = Path.GetFullPath(solutionFilename);
            if (!File.Exists(solutionFilename))
            {
                return false;
            }

            const string formatVersion = "Format Version ";
            foreach (string line in File.ReadLines(solutionFilename))
            {
                int index = line.IndexOf(formatVersion);
                if (index >= 0)
                {
                    switch (line.Substring(index + formatVersion.Length).Trim())
                    {
                        case "7.00":
                            solutionVersion = SolutionVersion.Format700;
                            break;
                        case "8.00":
                            solutionVersion = SolutionVersion.Format800;
                            break;
                        case "9.00":
                            solutionVersion = SolutionVersion.Format900;
                            break;
                        case "10.00":
                            solutionVersion = SolutionVersion.Format1000;
                            break;
                        case "11.00":
                            solutionVersion = SolutionVersion.Format1100;
                            break;
                        case "12.00":
                            solutionVersion = SolutionVersion.Format1200;
                            break;
                    }
                    break;
                }
            }
            return true;
        }
        #endregion // Protected Functions

        #region Private Functions
        private static List<string> NonEmpty(string[] parts)
        {
            List<string> nonEmptyParts = new List<string>();
            foreach (string part in parts)
            {
                if (!String.IsNullOrEmpty(part))
                {
                    nonEmptyParts.Add(part);
                }
            }
            return nonEmptyParts;
        }
        #endregion // Private Functions
    }
}
