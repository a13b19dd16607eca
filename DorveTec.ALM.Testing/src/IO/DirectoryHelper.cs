using System;
using System.IO;

namespace DorveTec.ALM.Testing.IO
{
    /// <summary>
    /// Static helpers for local folders used while checking message flow in tests.
    /// </summary>
    public class DirectoryHelper
    {
        /// <summary>
        /// Deletes files at every level but keeps all folders, including empty subfolders.
        /// </summary>
        public static void CleanDirectory(string folder)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                File.Delete(file);
            }

            foreach (string subFolder in Directory.GetDirectories(folder))
            {
                CleanDirectory(subFolder);
            }
        }

        /// <summary>
        /// Determines if directory is empty
        /// </summary>
        /// <param name="directory">Directory Path</param>
        /// <returns>True if the directory is empty</returns>
        public static bool IsDirectoryEmpty(string directory)
        {
            // Only files count; a directory holding only subfolders is reported empty.
            return Directory.GetFiles(directory).Length == 0;
        }

        /// <summary>
        /// Determines if there is at least one file in a directory. Useful for unit testing message
        /// flow.
        /// </summary>
        /// <param name="path">Directory Path</param>
        /// <param name="timeoutSeconds">Amount of seconds before it should no longer look for files</param>
        /// <returns>True within the time limit if a file if found, false if the counter was exceeded</returns>
        public static bool AreThereFilesInDirectory(string path, int timeoutSeconds = 30)
        {
            // Checks the folder in a tight loop with no pause until the deadline; a zero or
            // negative timeout returns false without looking.
            DateTime timeout = DateTime.Now.AddSeconds(timeoutSeconds);
            int files;

            while (DateTime.Now < timeout)
            {
                files = Directory.GetFiles(path).Length;
                if (files > 0) return true;
            }

            return false;
        }
    }
}
