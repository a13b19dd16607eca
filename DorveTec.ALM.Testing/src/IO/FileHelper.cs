using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace DorveTec.ALM.Testing.IO
{
    /// <summary>
    /// Static helpers for reading local text files in tests.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        ///     Reads the first line in a text file
        /// </summary>
        /// <param name="path">Local path of the file</param>
        /// <returns></returns>
        public static string ReadFirstLineInFile(string path)
        {
            string result;
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var reader = new StreamReader(fs);
                    result = reader.ReadLine();
                }
            }
            catch (IOException ex)
            {
                // Only a sharing lock is retried, matched on the English exception message; other
                // IO errors are rethrown.
                if (ex.Message.Contains("because it is being used by another process"))
                {
                    // A single retry after five seconds; if the file is still locked the second
                    // IOException is thrown to the caller.
                    Thread.Sleep(new TimeSpan(0, 0, 5));
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        var reader = new StreamReader(fs);
                        result = reader.ReadLine();
                    }
                }
                else
                {
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        ///     Reads the last line in a text file
        /// </summary>
        /// <param name="path">Local path of the file</param>
        public static string ReadLastLineInFile(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var reader = new StreamReader(fs);
                // An empty file returns an empty string rather than null.
                string lastLine = string.Empty;

                while (!reader.EndOfStream)
                {
                    lastLine = reader.ReadLine();
                }

                return lastLine;
            }
        }

        /// <summary>
        ///     Reads the Nth lien from the end of a text file
        /// </summary>
        /// <param name="path">Local path of the file</param>
        /// <param name="noLinesLeft">The position from the bottum of the file where the line you want is</param>
        public static string ReadLineNFromEndOfFile(string path, int noLinesLeft)
        {
            // The file is read twice, once to count and once to find the line, so it must not
            // change in between.
            int noLines = CountLinesInFile(path);
            int iterator = 0;

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var reader = new StreamReader(fs);
                string theLine = string.Empty;

                int linesLeft;

                // With noLinesLeft 0 the last line is returned; for a 10 line file and noLinesLeft
                // 2 the loop stops after line 8.
                do
                {
                    theLine = reader.ReadLine();
                    iterator++;
                    linesLeft = noLines - iterator;
                } while (linesLeft != noLinesLeft && theLine != null);

                return theLine;
            }
        }

        /// <summary>
        ///     Counts the number of lines in a text file
        /// </summary>
        /// <param name="path">Local path of the file</param>
        /// <returns>The line count</returns>
        public static int CountLinesInFile(string path)
        {
            int lineCount = 0;

            // FileShare.ReadWrite lets the count run while another process still has the file open
            // for writing.
            using (
                var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                        FileShare.ReadWrite))
            {
                var reader = new StreamReader(fs);
                while (!reader.EndOfStream)
                {
                    reader.ReadLine();
                    lineCount++;
                }
            }

            return lineCount;
        }

        /// <summary>
        ///     Determines if a file exists. Useful for unit tests as it keep checking until a timeout is reached
        /// </summary>
        /// <param name="path">Local path of the file</param>
        /// <param name="timeoutSeconds">Seconds to wait for the file before stopping</param>
        /// <returns></returns>
        public static bool DoesFileExist(string path, int timeoutSeconds = 30)
        {
            bool found = false;

            // Checks in a tight loop with no pause; a zero or negative timeout returns false
            // without checking.
            DateTime timeout = DateTime.Now.AddSeconds(timeoutSeconds);

            while (DateTime.Now < timeout)
            {
                found = File.Exists(path);

                if (found)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
