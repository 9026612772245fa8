/*
 * Copies a Visual Studio project's built output, plus files that travel with it, into
 * CopyDestFolder as an MSBuild task. Execute registers one pair of handlers per project type
 * (.VCPROJ, .CSPROJ, .VDPROJ) in two dictionaries, resolves the solution file and calls CopyFiles.
 * CopyFiles asks VisualStudioProjectParser for the project's type and file, gets the primary
 * output path from the first dictionary's handler and checks that it exists. It then gets parallel
 * source and destination lists from the second and copies them pair by pair. Copy errors are
 * gathered and logged, but Execute returns false only when Solution is empty.
 */
namespace RageBuildTasks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Build.Framework;
    using RSG.Base.Command;
    using RSG.Base.IO;
    using RSG.Base.Logging;

    public class CopySolutionBinaries : RageTaskBase
    {
        #region Constants
        /// <summary>
        /// C/C++ VC project type.
        /// </summary>
        private const string m_VCProjExtension = ".VCPROJ";

        /// <summary>
        /// C# CS project type.
        /// </summary>
        private const string m_CSProjExtension = ".CSPROJ";

        /// <summary>
        /// Deployment VD project type.
        /// </summary>
        private const string m_VDProjExtension = ".VDPROJ";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Solution path as given; Execute overwrites it with the file name GetSolutionFilename
        /// resolved, and later log titles and parsing use that value.
        /// </summary>
        private string m_solution;

        /// <summary>
        /// Optional project name within the solution; here it only changes the wording of messages
        /// and is passed as is to the parser.
        /// </summary>
        private string m_project;

        /// <summary>
        /// Solution configuration text such as Release|Win32; the part after the first '|' is read
        /// as the platform, and the whole string drives the per-type configuration mapping and file
        /// selection below.
        /// </summary>
        private string m_configuration;

        /// <summary>
        /// When set, a missing primary output is reported as a warning and not counted as an error,
        /// so CopyFiles ends with a successful status.
        /// </summary>
        private bool m_buildContinuedOnError;

        /// <summary>
        /// Base name, without extension, given to renamed destination files; each handler keeps the
        /// source file's own extension.
        /// </summary>
        private string m_renameDestFile;

        private string m_copyDestFolder;

        /// <summary>
        /// Enables copying of debug companions: one .cmp, .cmpmap or .map file for C++ projects,
        /// and every .pdb in the output folder for C# projects.
        /// </summary>
        private bool m_copyDebugFiles;

        /// <summary>
        /// Keys are the upper-case extension constants, and lookups use the default case-sensitive
        /// comparer, so the project type from the parser must match them exactly. Execute fills the
        /// dictionary, so lookups only work after it has run.
        /// </summary>
        private Dictionary<string, GetPrimaryFilenameDelegate> m_projectTypeToGetPrimaryFilenameDictionary = new Dictionary<string, GetPrimaryFilenameDelegate>();

        /// <summary>
        /// Keyed like the primary-filename dictionary; each handler fills the source and
        /// destination lists for its project type.
        /// </summary>
        private Dictionary<string, GetFilenamesToCopyDelegate> m_projectTypeToGetFilenamesToCopyDictionary = new Dictionary<string, GetFilenamesToCopyDelegate>();
        #endregion // Member Data

        #region Delegates
        /// <summary>
        /// Returns the absolute path of a project's main build output for the current
        /// Configuration; on failure the status is set to an error.
        /// </summary>
        private delegate string GetPrimaryFilenameDelegate(string projectFilename, out rageStatus obStatus);

        /// <summary>
        /// Appends to the two lists so that srcFiles[i] is copied to destFiles[i]; every registered
        /// handler puts the primary file first.
        /// </summary>
        private delegate void GetFilenamesToCopyDelegate(string primaryFilename, List<string> srcFiles, List<string> destFiles, out rageStatus obStatus);
        #endregion // Delegates

        #region Parameter Properties
        [Microsoft.Build.Framework.Required]
        public string Solution
        {
            get
            {
                return m_solution;
            }
            set
            {
                m_solution = value;
            }
        }

        public string Project
        {
            get
            {
                return m_project;
            }
            set
            {
                m_project = value;
            }
        }

        [Microsoft.Build.Framework.Required]
        public string Configuration
        {
            get
            {
                return m_configuration;
            }
            set
            {
                m_configuration = value;
            }
        }

        /// <summary>
        /// Text after the first '|': Release|Win32 gives Win32. Without a '|', IndexOf returns -1,
        /// so the whole configuration string is returned.
        /// </summary>
        public string PlatformName
        {
            get
            {
                return m_configuration.Substring(m_configuration.IndexOf('|') + 1);
            }
        }

        public bool BuildContinuedOnError
        {
            get
            {
                return m_buildContinuedOnError;
            }
            set
            {
                m_buildContinuedOnError = value;
            }
        }

        public string RenameDestFile
        {
            get
            {
                return m_renameDestFile;
            }
            set
            {
                m_renameDestFile = value;
            }
        }

        [Microsoft.Build.Framework.Required]
        public string CopyDestFolder
        {
            get
            {
                return m_copyDestFolder;
            }
            set
            {
                m_copyDestFolder = value;
            }
        }

        public bool CopyDebugFiles
        {
            get
            {
                return m_copyDebugFiles;
            }
            set
            {
                m_copyDebugFiles = value;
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
            if (String.IsNullOrEmpty(Solution))
            {
                // This is the only path on which Execute returns false; every later problem is
                // logged and the task still reports success.
                Log.LogWarning("CopyBinaries: Solution is not specified.");
                return false;
            }

            // Add the OutputFilename delegates to the configuration to delegate dictionary.
            m_projectTypeToGetPrimaryFilenameDictionary.Add(m_VCProjExtension, new GetPrimaryFilenameDelegate(GetVCprojPrimaryFilename));
            // Registration runs on every Execute, before any lookup in CopyFiles, and both
            // dictionaries use the same three extension constants as keys.
            m_projectTypeToGetPrimaryFilenameDictionary.Add(m_CSProjExtension, new GetPrimaryFilenameDelegate(GetCSprojPrimaryFilename));
            m_projectTypeToGetPrimaryFilenameDictionary.Add(m_VDProjExtension, new GetPrimaryFilenameDelegate(GetVDprojPrimaryFilename));

            // Add the file name delegates to the configuration to delegate dictionary.
            m_projectTypeToGetFilenamesToCopyDictionary.Add(m_VCProjExtension, new GetFilenamesToCopyDelegate(GetVCprojFilenamesToCopy));
            m_projectTypeToGetFilenamesToCopyDictionary.Add(m_CSProjExtension, new GetFilenamesToCopyDelegate(GetCSprojFilenamesToCopy));
            m_projectTypeToGetFilenamesToCopyDictionary.Add(m_VDProjExtension, new GetFilenamesToCopyDelegate(GetVDprojFilenamesToCopy));
            
            // Determine the sln filename.
            string solutionFilename = Solution;
            SolutionVersion solutionVersion;
            // GetSolutionFilename may rewrite the name through ref; a false result means the
            // solution file was not found, which is treated as nothing to copy rather than as a
            // failure.
            if (!GetSolutionFilename(ref solutionFilename, out solutionVersion))
            {
                Log.LogWarning("CopyBinaries: Ignoring {0} as the sln file does not exist.", solutionFilename);
                return true;
            }
            // Later steps read Solution, so they work with the resolved file name rather than the
            // input.
            Solution = solutionFilename;

            // Configuration is marked Required, but an empty value is still accepted here and
            // skipped with a warning.
            if (String.IsNullOrEmpty(Configuration))
            {
                Log.LogWarning("CopyBinaries: Ignoring {0} as the no configuration was specified.", Solution);
                return true;
            }

            // Copy the files.
            if (!String.IsNullOrEmpty(CopyDestFolder))
            {
                // Reached only when CopyDestFolder is set; an empty destination skips copying
                // entirely and the task succeeds.
                rageStatus obStatus = new rageStatus();
                CopyFiles(out obStatus);
                if (!obStatus.Success())
                {
                    Log.LogError(obStatus.ErrorString);
                    return true;
                }
            }

            return true;
        }
        #endregion // Task Execution Functions

        #region Private Functions

        /// <summary>
        /// Runs the whole copy for one solution, project and configuration and reports through
        /// obStatus. A parser failure is returned unchanged and unlogged. Any later problem is
        /// logged where it occurs and collected in obStatusErrorArray, and a non-empty list turns
        /// into one summary failure.
        /// </summary>
        private void CopyFiles(out rageStatus obStatus)
        {
            Log.LogMessage(MessageImportance.High, BuildLogTitle(String.Format("Copying Binaries for {0}", Path.GetFileName(Solution)), Project, Configuration), null);

            // Initialize a log file to temporary location.
            string strLogFilename = BuildLogFileName(GetMsBuildEnvironmentVariable("CCNetProject"), Path.GetFileNameWithoutExtension(Solution),
                                                        Project, Configuration, "copy");
            // The log file goes into the TEMP folder, named from the CCNetProject build variable,
            // the solution name without extension, project, configuration and the copy suffix.
            strLogFilename = Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), strLogFilename);
            string strLogTitle = BuildLogTitle(String.Format("Copy Binaries Log for {0}", Path.GetFileName(Solution)), Project, Configuration);
            rageHtmlLog log = new rageHtmlLog(strLogFilename, strLogTitle);
            log.UpdateFileInRealTime = false;
            List<string> obStatusErrorArray = new List<string>();

            // Determine the type of project.
            string projectType;
            string projectFilename;
            // Finds which project the solution entry refers to and its type key, which is compared
            // against the dictionary keys; on failure the method returns at once with the parser's
            // status, and Execute logs it.
            VisualStudioProjectParser.DetermineProjectTypeAndFilename(Solution, Project, out projectType,
                out projectFilename, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            // Determine the primary file.
            string primaryFilename = GetPrimaryFilename(projectType, projectFilename, out obStatus);

            // On an unknown type or parse failure the returned name is null or empty, but this
            // status check keeps it from reaching File.Exists.
            if (obStatus.Success())
            {
                // The primary output can be missing when the project did not build; the else
                // branch handles that case according to BuildContinuedOnError.
                if (File.Exists(primaryFilename))
                {
                    // Get the arrays of source and destination files to copy.
                    List<string> srcFiles;
                    List<string> destFiles;
                    GetFilenamesToCopy(projectType, primaryFilename, out srcFiles, out destFiles, out obStatus);
                    if (obStatus.Success())
                    {
                        // Files are paired by index, so unequal counts would pair the wrong files;
                        // the mismatch is recorded as an error and nothing is copied.
                        if (srcFiles.Count == destFiles.Count)
                        {
                            // Every registered handler adds the primary file first, so this only
                            // triggers for a handler that adds nothing.
                            if (srcFiles.Count == 0)
                            {
                                string error = String.Format("No source binaries found to copy for {0}.", Path.GetFileName(Solution));
                                log.LogEvent(String.Format("Error: {0}", error));
                                obStatusErrorArray.Add(error);
                                Log.LogError(error);
                            }
                            else
                            {
                                // A failed copy is recorded and logged, and the loop goes on with
                                // the remaining pairs.
                                for (int i = 0; i < srcFiles.Count; i++)
                                {
                                    // Copy the file.
                                    rageFileUtilities.CopyFile(srcFiles[i], destFiles[i], true, out obStatus);
                                    if (obStatus.Success())
                                    {
                                        string status = String.Format("Copied {0} to {1}", srcFiles[i], destFiles[i]);
                                        log.LogEvent(status);
                                        Log.LogMessage(MessageImportance.Normal, status);
                                    }
                                    else
                                    {
                                        string error = String.Format(obStatus.ErrorString);
                                        log.LogEvent(String.Format("Error: {0}", error));
                                        obStatusErrorArray.Add(error);
                                        Log.LogError(error);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string error = "The source and destination file lists have different lengths.";
                            log.LogEvent(String.Format("Error: {0}", error));
                            obStatusErrorArray.Add(error);
                            Log.LogError(error);
                        }
                    }
                    else
                    {
                        log.LogEvent(String.Format("Error: {0}", obStatus.ErrorString));
                        obStatusErrorArray.Add(obStatus.ErrorString);
                        Log.LogError(obStatus.ErrorString);
                    }
                }
                else
                {
                    // Warning path: nothing is added to obStatusErrorArray here.
                    if (BuildContinuedOnError)
                    {
                        string error = null;
                        // The message names the project only when Project is set, e.g. Ignoring
                        // Game.sln - Tools because the missing path does not exist.
                        if (!String.IsNullOrEmpty(Project))
                        {
                            error = String.Format("Ignoring {0} - {1} because {2} does not exist.", Path.GetFileName(Solution), Project, primaryFilename);
                        }
                        else
                        {
                            error = String.Format("Ignoring {0} because {1} does not exist.", Path.GetFileName(Solution), primaryFilename);
                        }
                        log.LogEvent(String.Format("Warning: {0}", error));
                        Log.LogWarning(error);
                    }
                    else
                    {
                        string error = null;
                        if (!String.IsNullOrEmpty(Project))
                        {
                            error = String.Format("Could not find {0}.  {1} - {2} may have failed to compile.", primaryFilename, (Path.GetFileName(Solution)), Project, primaryFilename);
                        }
                        else
                        {
                            error = String.Format("Could not find {0}.  {1} may have failed to compile.", primaryFilename, Path.GetFileName(Solution));
                        }
                        log.LogEvent(String.Format("Error: {0}", error));
                        obStatusErrorArray.Add(error);
                        Log.LogError(error);
                    }
                }
            }
            else
            {
                log.LogEvent(String.Format("Error: {0}", obStatus.ErrorString));
                obStatusErrorArray.Add(obStatus.ErrorString);
                Log.LogError(obStatus.ErrorString);
            }

            // If we got errors, fail the build.
            if (obStatusErrorArray.Count > 0)
            {
                // The summary is logged here only as a high-importance message; the individual
                // errors were already logged as errors, and Execute logs this status text as an
                // error again.
                obStatus = new rageStatus(String.Format("Error(s) copying binaries for {0}.", BuildLogTitle(Path.GetFileName(Solution), Project, Configuration)));
                Log.LogMessage(MessageImportance.High, obStatus.ErrorString);
            }
            else
            {
                obStatus = new rageStatus();
                Log.LogMessage(MessageImportance.High, "Copy Binaries Complete.");
            }
        }

        /// <summary>
        /// Dispatches on the project type key; an unsupported type yields null and a failing status
        /// without calling any handler.
        /// </summary>
        private string GetPrimaryFilename(string projectType, string projectFilename, out rageStatus obStatus)
        {
            // Get the delegate to call.
            GetPrimaryFilenameDelegate getPrimaryFilenameDelegate;
            if (!m_projectTypeToGetPrimaryFilenameDictionary.TryGetValue(projectType, out getPrimaryFilenameDelegate))
            {
                obStatus = new rageStatus(String.Format("The project type '{0}' is not supported.", projectType));
                return null;
            }

            // Call the delegate.
            return getPrimaryFilenameDelegate(projectFilename, out obStatus);
        }

        /// <summary>
        /// Converts the solution configuration into the project configuration name that
        /// VisualStudioProjectParser.GetOutputFilename is asked for, then returns that call's
        /// result and status. Only a two-part Config|Platform string is rewritten in the PS3 and
        /// RSC/TOOL branches; other shapes pass through unchanged.
        /// </summary>
        private string GetVCprojPrimaryFilename(string projectFilename, out rageStatus obStatus)
        {
            string outputFilename = null;
            string targetExt = null;
            obStatus = new rageStatus();

            string solutionConfiguration = Configuration;
            // Configurations mentioning PS3 anywhere, ignoring case, are rewritten to the form SN
            // PS3 [SNC ]<config>|Win32.
            if (solutionConfiguration.ToUpper().Contains("PS3"))
            {
                string[] strings = solutionConfiguration.Split('|');
                if (strings.Length == 2)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // If the first part holds PS3, SNC is looked for there and the second part
                    // becomes the configuration: PS3 SNC|Beta gives SN PS3 SNC Beta|Win32.
                    if (strings[0].ToUpper().Contains("PS3"))
                    {
                        sb.Append("SN PS3 ");
                        if (strings[0].ToUpper().Contains("SNC"))
                        {
                            sb.Append("SNC ");
                        }
                        sb.Append(strings[1]);
                        sb.Append("|Win32");
                    }
                    else
                    {
                        // Otherwise the second part is the platform: Release|PS3 gives SN PS3
                        // Release|Win32, and Debug|PS3 SNC gives SN PS3 SNC Debug|Win32.
                        sb.Append("SN PS3 ");
                        if (strings[1].ToUpper().Contains("SNC"))
                        {
                            sb.Append("SNC ");
                        }
                        sb.Append(strings[0]);
                        sb.Append("|Win32");
                    }
                    solutionConfiguration = sb.ToString();
                }
            }
            else if ((Configuration.ToUpper().Contains("RSC") || (Configuration.ToUpper().Contains("TOOL"))))
            {
                // RSC or TOOL must equal one whole part, ignoring case; that part is put first and
                // the other is appended without a separator. Release|Tool gives ToolRelease|Win32,
                // and RSC|Debug gives RSCDebug|Win32, while ToolDebug|Win32 stays unchanged.
                string[] strings = solutionConfiguration.Split('|');
                if (strings.Length == 2)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    if (strings[0].ToUpper() == "RSC" || strings[0].ToUpper() == "TOOL")
                    {
                        sb.Append(strings[0]);
                        sb.Append(strings[1]);
                        sb.Append("|Win32");
                        solutionConfiguration = sb.ToString();
                    }
                    else if (strings[1].ToUpper() == "RSC" || strings[1].ToUpper() == "TOOL")
                    {
                        sb.Append(strings[1]);
                        sb.Append(strings[0]);
                        sb.Append("|Win32");
                        solutionConfiguration = sb.ToString();
                    }
                }
            }
            else
            {
                // All other configurations only swap the platform name: Debug|Mixed Platforms
                // becomes Debug|Win32.
                solutionConfiguration = Configuration.Replace("Mixed Platforms", "Win32");
            }

            // The parser receives the mapped configuration together with the solution and project
            // file, and its status becomes this method's status.
            outputFilename = VisualStudioProjectParser.GetOutputFilename(Solution, projectFilename, solutionConfiguration, ref targetExt, out obStatus);

            return outputFilename;
        }

        /// <summary>
        /// Finds a C# project's output by scanning the project file line by line as text, not as
        /// XML, for AssemblyName, OutputType and OutputPath, then joins them into an absolute path.
        /// The solution's Mixed Platforms is mapped to AnyCPU to match the project's conditions.
        /// </summary>
        private string GetCSprojPrimaryFilename(string projectFilename, out rageStatus obStatus)
        {
            string outputFilename = null;
            string targetExt = null;
            string outputLocation = null;
            obStatus = new rageStatus();

            string solutionConfiguration = Configuration.Replace("Mixed Platforms", "AnyCPU");

            // This function parses a C# project file to find the output file, type, and location.
            TextReader textReader = null;
            try
            {
                textReader = new StreamReader(projectFilename);
                string strLine;

                // bWithinProperyGroup is true inside a property group that is not the chosen
                // configuration's. bConditionForCorrectPropertyFound is set at the chosen group's
                // opening line and never cleared, so from then on only the third branch runs,
                // reading OutputPath until the scan ends.
                bool bWithinProperyGroup = false;
                bool bConditionForCorrectPropertyFound = false;

                while ((strLine = textReader.ReadLine()) != null)
                {
                    // Look for configuration.
                    if ((!bWithinProperyGroup) && (!bConditionForCorrectPropertyFound))
                    {
                        // A match needs Condition on the opening line plus either the mapped
                        // configuration or the original with spaces removed: Release|Mixed
                        // Platforms matches a condition containing Release|AnyCPU, and Release|Any
                        // CPU matches through the space-removed form.
                        if (strLine.Contains("<PropertyGroup"))
                        {
                            if ((strLine.Contains("Condition")) &&
                                ((strLine.Contains(solutionConfiguration) ||
                                    strLine.Contains(Configuration.Replace(" ", string.Empty)))))
                            {
                                // Found the correct configuration.
                                bConditionForCorrectPropertyFound = true;
                            }
                            else
                            {
                                // Found a PropertyGroup but there was no condition or it's a different condition.
                                bWithinProperyGroup = true;
                            }
                        }
                        // Lines outside any property group, including the opening line itself,
                        // carry nothing to read.
                        continue;
                    }

                    // We are in a PropertyGroup. Find the various settings.
                    if (bWithinProperyGroup)
                    {
                        // Closing a non-chosen group returns the scan to looking for the next
                        // <PropertyGroup line.
                        if (strLine.Contains("</PropertyGroup>"))
                        {
                            bWithinProperyGroup = false;
                            if ((outputFilename != null) && (targetExt != null) && (outputLocation != null))
                            {
                                break;
                            }
                        }
                        else if (strLine.Contains("OutputType"))
                        {
                            // Splitting <OutputType>WinExe</OutputType> on angle brackets gives
                            // OutputType, WinExe and /OutputType, so index 1 is the value. Values
                            // containing EXE map to .exe and those containing LIBRARY to .dll; any
                            // other type leaves targetExt null, which ends in an error below.
                            string progOutputTypeLine = strLine.Trim();
                            string[] progOutputType =
                                progOutputTypeLine.Split(new char[] {'<', '>'}, StringSplitOptions.RemoveEmptyEntries);
                            if (progOutputType.Length >= 2)
                            {
                                if (progOutputType[1].ToUpper().Contains("EXE"))
                                {
                                    targetExt = ".exe";
                                }
                                else if (progOutputType[1].ToUpper().Contains("LIBRARY"))
                                {
                                    targetExt = ".dll";
                                }
                            }
                        }
                        else if (strLine.Contains("AssemblyName"))
                        {
                            // Same split as OutputType: <AssemblyName>Tool</AssemblyName> gives
                            // Tool. This and OutputType are read only from groups that come before
                            // the chosen configuration's group, so those groups must come first in
                            // the file.
                            string assemblyNameLine = strLine.Trim();
                            string[] assemblyName =
                                assemblyNameLine.Split(new char[] {'<', '>'}, StringSplitOptions.RemoveEmptyEntries);
                            if (assemblyName.Length >= 2)
                            {
                                outputFilename = assemblyName[1];
                            }
                        }
                    }

                    // We found a condition. See if this configuration contains the output information.
                    else if (bConditionForCorrectPropertyFound)
                    {
                        // The chosen group's closing tag ends the scan when all three values are
                        // set; if AssemblyName or OutputType is still missing, the loop runs to
                        // the end of the file and later OutputPath lines replace the stored one.
                        if (strLine.Contains("</PropertyGroup>"))
                        {
                            bWithinProperyGroup = false;
                            if ((outputFilename != null) && (targetExt != null) && (outputLocation != null))
                            {
                                break;
                            }
                        }
                        else if (strLine.Contains("OutputPath"))
                        {
                            // The OutputPath text is kept relative; it is resolved against the
                            // project folder at the end.
                            string outputPathLine = strLine.Trim();
                            string[] outputPath =
                                outputPathLine.Split(new char[] {'<', '>'}, StringSplitOptions.RemoveEmptyEntries);
                            if (outputPath.Length >= 2)
                            {
                                outputLocation = outputPath[1];
                            }
                        }
                    }
                }
                textReader.Close();
            }
            catch (Exception e)
            {
                // Any read failure, such as a missing project file, becomes a failing status with
                // the exception message and an empty result.
                if (textReader != null)
                {
                    textReader.Close();
                    textReader = null;
                }
                obStatus = new rageStatus(e.Message);
                return String.Empty;
            }

            // Each missing value gets its own message, so the log shows which setting was not
            // found.
            if (outputFilename == null)
            {
                obStatus =
                    new rageStatus(String.Format("Unable to determine the output file name for {0}.",
                        BuildLogTitle(Solution, Project, Configuration)));
                return String.Empty;
            }
            if (targetExt == null)
            {
                obStatus =
                    new rageStatus(String.Format("Unable to determine the output file type for {0}.",
                        BuildLogTitle(Solution, Project, Configuration)));
                return String.Empty;
            }
            if (outputLocation == null)
            {
                obStatus =
                    new rageStatus(String.Format("Unable to determine the output directory for {0}.",
                        BuildLogTitle(Solution, Project, Configuration)));
                return String.Empty;
            }

            // OutputPath is relative to the project's folder: C:\src\Tool\Tool.csproj with
            // OutputPath bin\Release\, AssemblyName Tool and OutputType Exe gives
            // C:\src\Tool\bin\Release\Tool.exe.
            string strFullOutputDirectory =
                Path.GetFullPath(Path.Combine(Path.GetDirectoryName(projectFilename), outputLocation));

            return Path.Combine(strFullOutputDirectory, outputFilename + targetExt);
        }

        /// <summary>
        /// Finds an installer project's output by walking the brace-nested text of the project
        /// file: a quoted line without ' = ' names the next block, '{' opens it and '}' closes the
        /// most recent one. OutputFilename is read only inside the block named exactly like the
        /// Configuration property, itself inside a Configurations block, and the scan stops at the
        /// first match.
        /// </summary>
        private string GetVDprojPrimaryFilename(string projectFilename, out rageStatus obStatus)
        {
            string strOutputFilename = null;
            obStatus = new rageStatus();

            string strSolutionConfiguration = Configuration.Replace("Mixed Platforms", "AnyCPU");

            // This function parses a VD project file to find the output file name.
            TextReader textReader = null;
            try
            {
                textReader = new StreamReader(projectFilename);
                // The stack holds the names of the open blocks, so a closing brace can tell which
                // flag to clear.
                Stack<string> parseStack = new Stack<string>();
                string strStackString = null;
                bool bWithinConfiguration = false;
                bool bWithinChosenConfiguration = false;

                string strLine = textReader.ReadLine();
                while (strLine != null)
                {
                    // A quoted line with no ' = ' is a block name, not a key-value entry; its
                    // surrounding quotes are stripped before it is stored.
                    if (strLine.Trim().StartsWith("\"") && (!strLine.Contains(" = ")))
                    {
                        // Found a new stack item.
                        strStackString = strLine.Trim().Trim(new char[] {'"'});
                    }
                    else if ((strLine.Trim() == "{") && (strStackString != null))
                    {
                        // Start of a new stack.
                        parseStack.Push(strStackString);
                        // Configurations is recognized only when no Configurations block is open,
                        // and the chosen configuration only inside one; a block with that name
                        // elsewhere does not set the flag.
                        if (!bWithinConfiguration && strStackString == "Configurations")
                        {
                            bWithinConfiguration = true;
                        }
                        else if (bWithinConfiguration && !bWithinChosenConfiguration && strStackString == Configuration)
                        {
                            bWithinChosenConfiguration = true;
                        }
                        strStackString = null;
                    }
                    else if ((strLine.Trim() == "}") && (strStackString == null))
                    {
                        // Pop the stack.
                        string strLastString = parseStack.Pop();
                        // Blocks are identified by name when popped, so closing the chosen
                        // configuration or Configurations clears its flag.
                        if (strLastString == Configuration)
                        {
                            bWithinChosenConfiguration = false;
                        }
                        else if (strLastString == "Configurations")
                        {
                            bWithinConfiguration = false;
                        }
                    }
                    else
                    {
                        // See if the line contains the output location.
                        if (bWithinChosenConfiguration)
                        {
                            // Splitting on quotes, '=' and ':' discards the key and anything
                            // before the last colon, and the last piece is taken: "OutputFilename"
                            // = "Release\Setup.msi" yields Release\Setup.msi.
                            if (strLine.Trim().StartsWith("\"OutputFilename\""))
                            {
                                string[] outputFilenameStrings = strLine.Split(new char[] {'"', '=', ':'},
                                    StringSplitOptions.RemoveEmptyEntries);
                                if (outputFilenameStrings.Length > 0)
                                {
                                    strOutputFilename = outputFilenameStrings[outputFilenameStrings.Length - 1];
                                    break;
                                }
                            }
                        }
                    }
                    strLine = textReader.ReadLine();
                }
                textReader.Close();
            }
            catch (Exception e)
            {
                // Read errors, including a '}' with no open block, which makes Pop throw, end in a
                // failing status with the exception message.
                if (textReader != null)
                {
                    textReader.Close();
                    textReader = null;
                }
                obStatus = new rageStatus(e.Message);
                return String.Empty;
            }

            if (strOutputFilename == null)
            {
                obStatus =
                    new rageStatus(String.Format("Unable to determine the output file name for {0}.",
                        BuildLogTitle(Solution, Project, Configuration)));
                return String.Empty;
            }

            // The output name is relative to the project's folder and is made absolute:
            // Release\Setup.msi for C:\src\Setup\Setup.vdproj gives
            // C:\src\Setup\Release\Setup.msi.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(projectFilename), strOutputFilename));
        }

        /// <summary>
        /// Both lists are created before the lookup, so the caller gets empty, non-null lists even
        /// for an unsupported type; handlers only append to them.
        /// </summary>
        private void GetFilenamesToCopy(string projectType, string primaryFilename, out List<string> srcFiles, out List<string> destFiles, out rageStatus obStatus)
        {
            srcFiles = new List<string>();
            destFiles = new List<string>();

            // Get the delegate to call.
            GetFilenamesToCopyDelegate getFilenamesToCopyDelegate;
            if (!m_projectTypeToGetFilenamesToCopyDictionary.TryGetValue(projectType, out getFilenamesToCopyDelegate))
            {
                obStatus = new rageStatus(String.Format("The project type '{0}' is not supported.", projectType));
                return;
            }

            // Call the delegate.
            getFilenamesToCopyDelegate(primaryFilename, srcFiles, destFiles, out obStatus);
        }

        /// <summary>
        /// Builds the C++ copy set: the primary output, optionally one debug map file beside it,
        /// and, for configurations without 360 or PS3, plug-in or library files from the same
        /// folder. Every source goes into CopyDestFolder under its own file name, except that
        /// RenameDestFile replaces the names of the primary file and the chosen map file.
        /// </summary>
        private void GetVCprojFilenamesToCopy(string primaryFilename, List<string> srcFiles, List<string> destFiles, out rageStatus obStatus)
        {
            srcFiles.Add(primaryFilename);

            // Look for matching .CMP file.
            string cmpFilename = String.Empty;
            // Only the first existing candidate is taken, in the order .cmp, .cmpmap, .map;
            // cmpFilename keeps the last name tried, which matters only if it was added to
            // srcFiles.
            if (CopyDebugFiles == true)
            {
                // Look for matching CMP file.
                cmpFilename = Path.ChangeExtension(primaryFilename, ".cmp");
                if (File.Exists(cmpFilename))
                {
                    srcFiles.Add(cmpFilename);
                }
                else
                {
                    cmpFilename = Path.ChangeExtension(primaryFilename, ".cmpmap");
                    if (File.Exists(cmpFilename))
                    {
                        srcFiles.Add(cmpFilename);
                    }
                    else
                    {
                        cmpFilename = Path.ChangeExtension(primaryFilename, ".map");
                        if (File.Exists(cmpFilename))
                        {
                            srcFiles.Add(cmpFilename);
                        }
                    }
                }
            }

            // These searches look only in the primary file's own folder, not in subfolders, and
            // skip the primary file itself by a case-insensitive comparison.
            if (!Configuration.ToUpper().Contains("360") && !Configuration.ToUpper().Contains("PS3"))
            {
                // The Max8 and Max9 check is case-sensitive; such configurations collect .dlm
                // files, the versioned Release configurations collect .mll files, and all others
                // collect .dll and .pyd files.
                if ((Configuration.Contains("Max9")) || (Configuration.Contains("Max8")))
                {
                    // Look for copy binaries.
                    string[] copyBinaryFilenameArray = Directory.GetFiles(Path.GetDirectoryName(primaryFilename), "*.dlm");
                    if (copyBinaryFilenameArray.Length > 0)
                    {
                        foreach (string copyBinaryFilename in copyBinaryFilenameArray)
                        {
                            if (copyBinaryFilename.ToUpper() != primaryFilename.ToUpper())
                            {
                                srcFiles.Add(copyBinaryFilename);
                            }
                        }
                    }
                }
                else if ((Configuration.Contains("7.0Release")) || (Configuration.Contains("8.0Release")) ||
                            (Configuration.Contains("9.0Release")) || (Configuration.Contains("2008Release")))
                {
                    // Look for copy binaries.
                    string[] copyBinaryFilenameArray = Directory.GetFiles(Path.GetDirectoryName(primaryFilename), "*.mll");
                    if (copyBinaryFilenameArray.Length > 0)
                    {
                        foreach (string copyBinaryFilename in copyBinaryFilenameArray)
                        {
                            if (copyBinaryFilename.ToUpper() != primaryFilename.ToUpper())
                            {
                                srcFiles.Add(copyBinaryFilename);
                            }
                        }
                    }
                }
                else
                {
                    // Look for copy binaries.
                    string[] copyBinaryFilenameArray = Directory.GetFiles(Path.GetDirectoryName(primaryFilename), "*.dll");
                    if (copyBinaryFilenameArray.Length > 0)
                    {
                        foreach (string copyBinaryFilename in copyBinaryFilenameArray)
                        {
                            if (copyBinaryFilename.ToUpper() != primaryFilename.ToUpper())
                            {
                                srcFiles.Add(copyBinaryFilename);
                            }
                        }
                    }

                    // Look for pyd binaries.
                    copyBinaryFilenameArray = Directory.GetFiles(Path.GetDirectoryName(primaryFilename), "*.pyd");
                    if (copyBinaryFilenameArray.Length > 0)
                    {
                        foreach (string copyBinaryFilename in copyBinaryFilenameArray)
                        {
                            if (copyBinaryFilename.ToUpper() != primaryFilename.ToUpper())
                            {
                                srcFiles.Add(copyBinaryFilename);
                            }
                        }
                    }
                }
            }

            // Example on a configuration without 360 or PS3: primary C:\out\Game.exe with Game.cmp
            // beside it and RenameDestFile Beta gives Beta.exe and Beta.cmp in CopyDestFolder,
            // while a sibling Util.dll keeps its name.
            foreach (string srcFile in srcFiles)
            {
                string newDestFilename = Path.GetFileName(srcFile);
                // Matching uses exact string equality, which works because the primary and map
                // entries were added from these same variables.
                if ((!String.IsNullOrEmpty(RenameDestFile)) && (srcFile == primaryFilename || srcFile == cmpFilename))
                {
                    newDestFilename = RenameDestFile + Path.GetExtension(srcFile);
                }
                newDestFilename = Path.GetFullPath(Path.Combine(CopyDestFolder, newDestFilename));

                destFiles.Add(newDestFilename);
            }

            obStatus = new rageStatus();
        }

        /// <summary>
        /// Builds the C# copy set: the primary output and, for configurations without 360 or PS3,
        /// every other .dll in its folder, the matching .config file and, with CopyDebugFiles,
        /// every .pdb there. Only the primary file is renamed, so Tool.exe.config keeps its name
        /// even when Tool.exe becomes Beta.exe.
        /// </summary>
        private void GetCSprojFilenamesToCopy(string primaryFilename, List<string> srcFiles, List<string> destFiles, out rageStatus obStatus)
        {
            srcFiles.Add(primaryFilename);

            if (!Configuration.ToUpper().Contains("360") && !Configuration.ToUpper().Contains("PS3"))
            {
                // Look for copy binaries.
                string[] copyBinaryFilenameArray = Directory.GetFiles(Path.GetDirectoryName(primaryFilename), "*.dll");
                if (copyBinaryFilenameArray.Length > 0)
                {
                    foreach (string copyBinaryFilename in copyBinaryFilenameArray)
                    {
                        if (copyBinaryFilename.ToUpper() != primaryFilename.ToUpper())
                        {
                            srcFiles.Add(copyBinaryFilename);
                        }
                    }
                }

                // Look for config file.
                string configFile = primaryFilename + ".config";
                if (File.Exists(configFile))
                {
                    srcFiles.Add(configFile);
                }

                //Look for the debug files.
                if (CopyDebugFiles == true)
                {
                    // Every .pdb file in the folder is taken, not only the one matching the
                    // primary output.
                    string[] debugFilenames = Directory.GetFiles(Path.GetDirectoryName(primaryFilename), "*.pdb");
                    if (debugFilenames.Length > 0)
                    {
                        foreach (string debugFilename in debugFilenames)
                        {
                            srcFiles.Add(debugFilename);
                        }
                    }
                }
            }

            foreach (string srcFile in srcFiles)
            {
                string newDestFilename = Path.GetFileName(srcFile);
                if ((!String.IsNullOrEmpty(RenameDestFile)) && (srcFile == primaryFilename))
                {
                    newDestFilename = RenameDestFile + Path.GetExtension(srcFile);
                }
                newDestFilename = Path.GetFullPath(Path.Combine(CopyDestFolder, newDestFilename));

                destFiles.Add(newDestFilename);
            }

            obStatus = new rageStatus();
        }

        /// <summary>
        /// An installer project copies only its primary output; srcFiles[0] is that file because
        /// GetFilenamesToCopy passes in empty lists.
        /// </summary>
        private void GetVDprojFilenamesToCopy(string primaryFilename, List<string> srcFiles, List<string> destFiles, out rageStatus obStatus)
        {
            srcFiles.Add(primaryFilename);

            string destFilename = Path.GetFileName(srcFiles[0]);
            if (!String.IsNullOrEmpty(RenameDestFile))
            {
                destFilename = RenameDestFile + Path.GetExtension(srcFiles[0]);
            }
            destFilename = Path.GetFullPath(Path.Combine(CopyDestFolder, destFilename));
            destFiles.Add(destFilename);

            obStatus = new rageStatus();
        }
        #endregion // Private Functions
    }
}
