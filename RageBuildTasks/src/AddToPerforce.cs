/*
 * Gathers file paths from an explicit item list and, optionally, from a directory scan, then tries
 * to add each one to Perforce through the ragePerforce connection. Execute builds and sorts the
 * list, AddFiles tallies each file's outcome, and AddFile asks Perforce whether the file is
 * already known before adding it. The task returns false only when at least one add fails; skipped
 * files and lookup warnings leave the result true.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using RSG.Base.SCM;

namespace RageBuildTasks
{
    public class AddToPerforce : RagePerforceTaskBase
    {
        #region RageBuildTask Variables

        private ITaskItem[] m_filenames = null;
        private string m_localDirectory = null;
        /// <summary>
        /// Defaults to true, so directory scans include subdirectories unless Recurse is set to
        /// false.
        /// </summary>
        private bool m_recurseDirectory = true;
        /// <summary>
        /// When null, the directory scan falls back to the single pattern "*.*".
        /// </summary>
        private ITaskItem[] m_filePatterns = null;

        /// <summary>
        /// Outcome of one file, which AddFiles counts into the summary totals.
        /// </summary>
        private enum AddFileResult
        {
            Added,
            Failed,
            Skipped
        }

        #endregion

        #region RageBuildTask Properties

        public ITaskItem[] Filenames
        {
            get { return (m_filenames); }
            set { m_filenames = value; }
        }

        public String LocalDirectory
        {
            get { return (m_localDirectory); }
            set { m_localDirectory = value; }
        }

        public bool Recurse
        {
            get { return (m_recurseDirectory); }
            set { m_recurseDirectory = value; }
        }

        public ITaskItem[] FilePatterns
        {
            get { return (m_filePatterns); }
            set { m_filePatterns = value; }
        }

        #endregion

        #region RageBuildTask Task Functions

        public override bool Execute()
        {
            List<String> filenames = new List<String>();

            // Explicit items are taken by ItemSpec and are not checked for existence on disk here.
            if ( null != Filenames )
            {
                foreach ( ITaskItem file in Filenames )
                {
                    filenames.Add( file.ItemSpec );
                }
            }

            // The scan runs only when LocalDirectory is set. No duplicates are removed, so a file
            // matched by two patterns or also listed in Filenames appears twice in the list.
            if ( !String.IsNullOrEmpty( LocalDirectory ) )
            {
                if ( null != FilePatterns )
                {
                    foreach ( ITaskItem pattern in FilePatterns )
                    {
                        // A failing pattern only logs a warning, and the remaining patterns are
                        // still searched.
                        try
                        {
                            string [] moreFiles = Directory.GetFiles( LocalDirectory, pattern.ToString( ), Recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly );
                            if ( moreFiles != null && moreFiles.Length > 0 )
                            {
                                filenames.AddRange( moreFiles );
                            }
                        }
                        catch ( Exception e )
                        {
                            Log.LogWarning( "Directory.GetFiles exception: {0}: Pattern '{1}'.", e.Message, pattern.ToString( ) );
                        }
                    }
                }
                else
                {
                    try
                    {
                        string [] moreFiles = Directory.GetFiles( LocalDirectory, "*.*", Recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly );
                        if ( moreFiles != null && moreFiles.Length > 0 )
                        {
                            filenames.AddRange( moreFiles );
                        }
                    }
                    catch ( Exception e )
                    {
                        Log.LogWarning( "Directory.GetFiles exception: {0}: Pattern '*.*'.", e.Message );
                    }
                }
            }

            int iAdded = 0;
            int iFailed = 0;
            int iSkipped = 0;

            // Sorting makes adds and their log messages follow path order rather than input order.
            filenames.Sort();
            bool result = AddFiles( filenames, ref iAdded, ref iFailed, ref iSkipped );

            Log.LogMessage( MessageImportance.High, "{0} Added    {1} Failed    {2} Skipped.", iAdded, iFailed, iSkipped );

            return ( result );
        }

        #endregion

        #region Controller Functions

        /// <summary>
        /// Every file is attempted even after a failure, so one bad file doesn't stop the rest from
        /// being added.
        /// </summary>
        private bool AddFiles( List<String> filenames, ref int iAdded, ref int iFailed, ref int iSkipped )
        {
            foreach ( String filename in filenames )
            {
                switch ( AddFile( filename ) )
                {
                    case AddFileResult.Added:
                        ++iAdded;
                        break;

                    case AddFileResult.Failed:
                        ++iFailed;
                        break;

                    case AddFileResult.Skipped:
                        ++iSkipped;
                        break;
                }
            }

            // For example, 5 added, 0 failed and 3 skipped returns true, while 5 added and 1
            // failed returns false.
            return ( 0 == iFailed );
        }

        private AddFileResult AddFile( String filename )
        {
            RSG.Base.Command.rageStatus status;

            try
            {
                // Only a confirmed existing file is skipped. A lookup exception or a non-success
                // status just warns and falls through, so the add is still attempted.
                if ( ragePerforce.FileExists( filename, out status ) )
                {
                    Log.LogMessage( MessageImportance.Normal, "Skipping '{0}' because it already exists in Perforce.", filename );
                    return ( AddFileResult.Skipped );
                }
                else
                {
                    if ( !status.Success( ) )
                    {
                        Log.LogWarning( "FileExists problem:  {0}: '{1}'.", status.ErrorString, filename );
                    }
                }
            }
            catch ( Exception e )
            {
                Log.LogWarning( "FileExists exception: {0}: '{1}'.", e.Message, filename );
            }

            try
            {
                // Success is judged by the returned status, while an exception is caught below and
                // also counted as a failure.
                ragePerforce.AddFile( filename, false, out status );

                if ( status.Success( ) )
                {
                    Log.LogMessage( MessageImportance.Normal, "Added '{0}'.", filename );
                    return ( AddFileResult.Added );
                }
                else
                {
                    // An error is logged rather than a warning, so the failure shows in the build
                    // log even though later files continue.
                    Log.LogError( "Unable to add '{0}': '{1}'.", filename, status.ErrorString );
                    return ( AddFileResult.Failed );
                }
            }
            catch ( Exception e )
            {
                Log.LogError( "AddFile exception: {0}: '{1}'.", e.Message, filename );
                return ( AddFileResult.Failed );
            }
        }

        #endregion
    }
}
