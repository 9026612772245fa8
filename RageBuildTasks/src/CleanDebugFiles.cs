/*
 * Deletes build debug outputs (.map, .cmpmap, .cmp and .pdb files) from a folder and every folder
 * below it, as an MSBuild task. Execute rejects an empty Folder, turns it into an absolute path,
 * then calls the status-returning DeleteDebugFiles, which runs the pattern overload once per
 * extension. Each pattern call appends its failures to one shared list, so a failed delete does
 * not stop the remaining files or patterns. Any entry in that list makes Execute return false.
 * Read-only files are left in place without an error.
 */
namespace RageBuildTasks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using RSG.Base.Command;
    using RSG.Base.IO;
    using RSG.Base.Logging;

    public class CleanDebugFiles : RageTaskBase
    {
        #region Member Data

        /// <summary>
        /// Holds the root folder; Execute replaces it with its absolute form before any search uses
        /// it.
        /// </summary>
        private string m_folder;
        #endregion // Member Data

        #region Parameter Properties
        [Microsoft.Build.Framework.Required]
        public string Folder
        {
            get
            {
                return m_folder;
            }
            set
            {
                m_folder = value;
            }
        }
        #endregion // Parameter Properties

        #region Task Execution Functions
        /// <summary>
        /// When implemented in a derived class, executes a task.
        /// </summary>
        /// <returns>
        /// true if the task executed successfully; otherwise, false.
        /// </returns>
        public override bool Execute()
        {
            // Validate the inputs.
            if (String.IsNullOrEmpty(Folder))
                return false;

            // Clean up the folder name.
            Folder = Path.GetFullPath(Folder);

            // Delete the debug files.
            rageStatus obStatus;
            DeleteDebugFiles(out obStatus);
            // Failure here means at least one delete failed; the individual errors were already
            // logged by the pattern overload.
            if (!obStatus.Success())
            {
                return false;
            }

            return true;
        }
        #endregion // Task Execution Functions

        #region Private Functions
        private void DeleteDebugFiles(out rageStatus obStatus)
        {
            Log.LogMessage(MessageImportance.High, BuildLogTitle(String.Format("Deleting debug binaries in '{0}'.", Folder)), null);

            // Initialize a log file to temporary location.
            string[] folderSplitArray = Folder.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The log name uses the last segment of the folder path, so a Folder of C:\build\bin
            // contributes bin; empty segments from trailing or doubled separators are dropped by
            // the split.
            string strLogFilename = BuildLogFileName(GetMsBuildEnvironmentVariable("CCNetProject"), folderSplitArray[folderSplitArray.Length - 1], 
                                                        "delete", null, null);
            strLogFilename = Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), strLogFilename);
            string strLogTitle = BuildLogTitle(String.Format("Clean Debug Files Log for '{0}'", Folder));
            rageHtmlLog log = new rageHtmlLog(strLogFilename, strLogTitle);
            log.UpdateFileInRealTime = false;
            List<string> obStatusErrorArray = new List<string>();

            // Delete the debug files.
            DeleteDebugFiles("*.map", obStatusErrorArray);
            // Each pattern is searched independently, and errors from all four calls build up in
            // the same list instead of ending the run.
            DeleteDebugFiles("*.cmpmap", obStatusErrorArray);
            DeleteDebugFiles("*.cmp", obStatusErrorArray);
            DeleteDebugFiles("*.pdb", obStatusErrorArray);

            // If we got errors, fail the build.
            if (obStatusErrorArray.Count > 0)
            {
                // One summary error is enough here because every failed file was logged separately
                // as it happened.
                obStatus = new rageStatus(String.Format("Error(s) deleting debug files from {0}.", Folder));
                Log.LogError(obStatus.ErrorString);
            }
            else
            {
                obStatus = new rageStatus();
                Log.LogMessage(MessageImportance.High, "Clean Debug Files Successful.");
            }
        }

        private void DeleteDebugFiles(string strSearchPattern, List<string> astrErrorsAsText)
        {
            // SearchOption.AllDirectories makes the search recursive, so matching files in every
            // subfolder of Folder are removed too.
            string[] matchingFileNameArray = Directory.GetFiles(Folder, strSearchPattern, SearchOption.AllDirectories);
            foreach (string matchingFileName in matchingFileNameArray)
            {
                FileAttributes fileAttributes = File.GetAttributes(matchingFileName);
                // Read-only files are skipped silently: they are neither deleted nor counted as
                // errors.
                if ((fileAttributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                {
                    rageStatus obStatus;
                    rageFileUtilities.DeleteLocalFile(matchingFileName, out obStatus);
                    if (obStatus.Success())
                    {
                        string strStatusMessage = String.Format("Deleted {0}.", matchingFileName);
                        Log.LogMessage(MessageImportance.Normal, strStatusMessage);
                    }
                    else
                    {
                        astrErrorsAsText.Add(obStatus.ErrorString);
                        Log.LogError(obStatus.ErrorString);
                    }
                }
            }
        }
        #endregion // Private Functions
    }
}
