// A stand-in for the maker's shared library RSG.Base: file copy and delete reporting a status.
using System;
using System.IO;
using RSG.Base.Command;

namespace RSG.Base.IO
{
    public static class rageFileUtilities
    {
        /// <summary>
        /// Creates the destination folder when it is missing.
        /// </summary>
        public static void CopyFile(string srcFilename, string destFilename, bool overwrite, out rageStatus obStatus)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destFilename)));
                File.Copy(srcFilename, destFilename, overwrite);
                obStatus = new rageStatus();
            }
            catch (Exception e)
            {
                obStatus = new rageStatus(e.Message);
            }
        }

        public static void DeleteLocalFile(string filename, out rageStatus obStatus)
        {
            try
            {
                File.Delete(filename);
                obStatus = new rageStatus();
            }
            catch (Exception e)
            {
                obStatus = new rageStatus(e.Message);
            }
        }
    }
}
