using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.FtpClient;

namespace DorveTec.ALM.Testing.Ftp
{
    /// <summary>
    /// Each operation opens and disposes its own FTP connection using the server, login and
    /// password set on this instance.
    /// </summary>
    public class FtpHelper
    {
        /// <summary>
        ///     The IP address of the FTP server
        /// </summary>
        public string ServerAdress { get; set; }

        /// <summary>
        ///     The username for logging into the FTP server
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        ///     The password for loggin into the FTP server
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///     Returns a list of all files and folders in a directory on the FTP server
        /// </summary>
        /// <param name="path">The remote path to get the listing from</param>
        /// <returns>A list of strings representing the names of the files and folders in the directory</returns>
        public List<string> DirectoryListing(string path)
        {
            // Returns full remote paths, not bare names, as given by FullName.
            var listing = new List<string>();
            using (var conn = new FtpClient())
            {
                conn.Host = ServerAdress;
                conn.Credentials = new NetworkCredential(Login, Password);
                conn.Connect();
                // Fails here if the path does not exist, before any listing is read.
                conn.SetWorkingDirectory(path);

                var listItems = conn.GetListing(path);

                listing.AddRange(listItems.Select(ftpFile => ftpFile.FullName));
            }
            return listing;
        }

        /// <summary>
        ///     Clears all files and folders in a directory on the FTP server
        /// </summary>
        /// <param name="path">The FTP path that will be deleted</param>
        public void ClearFtpDirectory(string path)
        {
            // The listing is taken on one connection and closed before deleting, because each
            // delete opens its own connection.
            FtpListItem[] listing = null;


            using (var conn = new FtpClient())
            {
                conn.Host = ServerAdress;
                conn.Credentials = new NetworkCredential(Login, Password);
                // The working directory is set before Connect here, while the listing uses the
                // full path anyway.
                conn.SetWorkingDirectory(path);
                conn.Connect();
                listing = conn.GetListing(path);
            }

            // Items that are neither files nor directories, such as links, are left in place.
            foreach (FtpListItem item in listing)
            {
                if (item.Type == FtpFileSystemObjectType.Directory)
                {
                    DeleteFtpDirectory(item.FullName);
                }
                else if (item.Type == FtpFileSystemObjectType.File)
                {
                    DeleteFtpFile(item.FullName);
                }
            }
        }

        /// <summary>
        ///     Deletes a directory on the FTP server
        /// </summary>
        /// <param name="path">The FTP path that will be deleted</param>
        public void DeleteFtpDirectory(string path)
        {
            using (var conn = new FtpClient())
            {
                conn.Host = ServerAdress;
                conn.Credentials = new NetworkCredential(Login, Password);
                conn.SetWorkingDirectory(path);
                conn.Connect();
                // The true argument deletes the directory together with everything inside it.
                conn.DeleteDirectory(path, true);
            }
        }

        /// <summary>
        ///     Deletes a file on the FTP server
        /// </summary>
        /// <param name="path">The FTP path of the file that will be deleted</param>
        public void DeleteFtpFile(string path)
        {
            using (var conn = new FtpClient())
            {
                conn.Host = ServerAdress;
                conn.Credentials = new NetworkCredential(Login, Password);
                conn.Connect();
                conn.DeleteFile(path);
            }
        }

        /// <summary>
        ///     Uploads a directory to the FTP server
        /// </summary>
        /// <param name="sourcePath">The local path of the directory</param>
        /// <param name="uploadPath">The FTP path where the directory will be uploaded</param>
        /// <param name="dataType">The type of data that is in the directory. Can be ASCII or Binary</param>
        public void UploadDirectory(string sourcePath, string uploadPath, FtpDataType dataType = FtpDataType.Binary)
        {
            // Only the top level is read here; subfolders are handled by the recursion at the end.
            var files = Directory.GetFiles(sourcePath, "*.*");
            var folders = Directory.GetDirectories(sourcePath);

            //Upload files
            foreach (var file in files)
            {
                // A new connection is opened for every file.
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    using (var conn = new FtpClient())
                    {
                        conn.Host = ServerAdress;
                        conn.Credentials = new NetworkCredential(Login, Password);
                        conn.Connect();
                        string remoteFile = uploadPath + "/" + Path.GetFileName(file);

                        using (Stream os = conn.OpenWrite(remoteFile, dataType))
                        {
                            // The file is copied byte for byte; the FTP stream is flushed before
                            // it is disposed.
                            fs.CopyTo(os);
                            os.Flush();
                        }
                    }
                }
            }

            //Create directories in FTP
            foreach (var folder in folders)
            {
                using (var conn = new FtpClient())
                {
                    conn.Host = ServerAdress;
                    conn.Credentials = new NetworkCredential(Login, Password);
                    conn.Connect();
                    string ftpPath = uploadPath + "/" + Path.GetFileName(folder);
                    // Folders must exist on the server before the recursive call uploads files
                    // into them.
                    conn.CreateDirectory(ftpPath);
                }
            }

            //Upload files in new directories on FTP
            foreach (string folder in folders)
            {
                string uploadFolder = uploadPath + "/" + Path.GetFileName(folder);
                // Recurses depth first; every level opens one connection per file and per folder.
                UploadDirectory(folder, uploadFolder, dataType);
            }
        }
    }
}
