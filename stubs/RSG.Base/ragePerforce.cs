// A stand-in for the maker's shared library RSG.Base, and for the Perforce server that cannot be
// had here. The depot is kept in the folder named by the environment variable P4ROOT, as two
// plain text files of full local paths, one a line: depot.txt holds the files in the depot and
// opened.txt the files opened for add in the pending changelist.
using System;
using System.Collections.Generic;
using System.IO;
using RSG.Base.Command;

namespace RSG.Base.SCM
{
    public static class ragePerforce
    {
        private const string m_depotFilename = "depot.txt";

        private const string m_openedFilename = "opened.txt";

        /// <summary>
        /// True for a file in the depot or opened for add.
        /// </summary>
        public static bool FileExists(string filename, out rageStatus obStatus)
        {
            string root = GetRoot(out obStatus);
            if (root == null)
            {
                return false;
            }
            string fullFilename = Path.GetFullPath(filename);
            return ReadList(root, m_depotFilename).Contains(fullFilename) || ReadList(root, m_openedFilename).Contains(fullFilename);
        }

        /// <summary>
        /// Opens an existing local file for add in the pending changelist. The flag is not used
        /// by the stand-in.
        /// </summary>
        public static void AddFile(string filename, bool flag, out rageStatus obStatus)
        {
            string root = GetRoot(out obStatus);
            if (root == null)
            {
                return;
            }
            string fullFilename = Path.GetFullPath(filename);
            if (!File.Exists(fullFilename))
            {
                obStatus = new rageStatus(String.Format("{0} - no such file.", fullFilename));
                return;
            }
            if (!ReadList(root, m_openedFilename).Contains(fullFilename))
            {
                File.AppendAllLines(Path.Combine(root, m_openedFilename), new string[] { fullFilename });
            }
        }

        /// <summary>
        /// Reverts every file opened in the pending changelist; the local files stay.
        /// </summary>
        public static void RevertChangelist(out rageStatus obStatus)
        {
            string root = GetRoot(out obStatus);
            if (root != null)
            {
                File.WriteAllText(Path.Combine(root, m_openedFilename), String.Empty);
            }
        }

        private static string GetRoot(out rageStatus obStatus)
        {
            string root = Environment.GetEnvironmentVariable("P4ROOT");
            if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                obStatus = new rageStatus(String.Format("P4ROOT '{0}' is not set to a folder.", root));
                return null;
            }
            obStatus = new rageStatus();
            return root;
        }

        private static List<string> ReadList(string root, string listFilename)
        {
            string listPath = Path.Combine(root, listFilename);
            return File.Exists(listPath) ? new List<string>(File.ReadAllLines(listPath)) : new List<string>();
        }
    }
}
