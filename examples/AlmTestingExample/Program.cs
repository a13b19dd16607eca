using System;
using System.IO;
using DorveTec.ALM.Testing.Ftp;
using DorveTec.ALM.Testing.IO;
using DorveTec.ALM.Testing.TestEvents;

namespace AlmTestingExample
{
    /// <summary>
    /// Uploads a local folder to an FTP server and lists it, records a test event and checks that it
    /// is next, then reads the uploaded files' lines.
    /// Usage: AlmTestingExample.exe ftpHost login password localFolder
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var ftp = new FtpHelper { ServerAdress = args[0], Login = args[1], Password = args[2] };
            var localFolder = args[3];

            // An empty upload path is the FTP root, as each name is appended after a "/"
            ftp.UploadDirectory(localFolder, "");
            foreach (var remotePath in ftp.DirectoryListing("/"))
            {
                Console.WriteLine("On the FTP server: {0}", remotePath);
            }

            TestEventsManager.Record("FolderUploaded", localFolder);
            Console.WriteLine("FolderUploaded is the next test event: {0}", TestEventsManager.IsEventNext("FolderUploaded", true, 5));

            foreach (var file in Directory.GetFiles(localFolder))
            {
                Console.WriteLine("{0}: {1} lines, the last one: {2}", Path.GetFileName(file), FileHelper.CountLinesInFile(file), FileHelper.ReadLastLineInFile(file));
            }
        }
    }
}
