// Stand-in for the System.Net.FtpClient package, which is not served: the members that FtpHelper
// calls, handing on to the served FluentFTP package.
using System.IO;
using System.Linq;

namespace System.Net.FtpClient
{
    public enum FtpDataType
    {
        ASCII,
        Binary
    }

    public enum FtpFileSystemObjectType
    {
        File,
        Directory,
        Link
    }

    public class FtpListItem
    {
        public string FullName { get; internal set; }

        public FtpFileSystemObjectType Type { get; internal set; }
    }

    public class FtpClient : IDisposable
    {
        private readonly FluentFTP.FtpClient _client = new FluentFTP.FtpClient();

        public FtpClient()
        {
            // As in the package stood in for, a command connects first when not yet connected.
            _client.Config.SelfConnectMode = FluentFTP.FtpSelfConnectMode.Always;
        }

        public string Host
        {
            get { return _client.Host; }
            set { _client.Host = value; }
        }

        public NetworkCredential Credentials
        {
            get { return _client.Credentials; }
            set { _client.Credentials = value; }
        }

        public void Connect()
        {
            _client.Connect();
        }

        public void SetWorkingDirectory(string path)
        {
            _client.SetWorkingDirectory(path);
        }

        /// <summary>
        /// Each item gets only FullName and Type here, unlike System.Net.FtpClient, whose list
        /// items also carry name, size and modification time; any kind other than directory or link
        /// becomes File.
        /// </summary>
        public FtpListItem[] GetListing(string path)
        {
            return _client.GetListing(path).Select(item => new FtpListItem
            {
                FullName = item.FullName,
                Type = item.Type == FluentFTP.FtpObjectType.Directory ? FtpFileSystemObjectType.Directory
                    : item.Type == FluentFTP.FtpObjectType.Link ? FtpFileSystemObjectType.Link
                    : FtpFileSystemObjectType.File
            }).ToArray();
        }

        /// <summary>
        /// With force the directory goes with everything in it; otherwise it must be empty.
        /// </summary>
        public void DeleteDirectory(string path, bool force)
        {
            if (force)
            {
                _client.DeleteDirectory(path);
                return;
            }
            var reply = _client.Execute("RMD " + path);
            if (!reply.Success)
            {
                throw new FluentFTP.Exceptions.FtpCommandException(reply);
            }
        }

        public void DeleteFile(string path)
        {
            _client.DeleteFile(path);
        }

        public void CreateDirectory(string path)
        {
            _client.CreateDirectory(path);
        }

        public Stream OpenWrite(string path, FtpDataType type)
        {
            return _client.OpenWrite(path, type == FtpDataType.ASCII ? FluentFTP.FtpDataType.ASCII : FluentFTP.FtpDataType.Binary);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
