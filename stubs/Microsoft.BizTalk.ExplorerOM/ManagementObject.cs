// Stand-in for the WMI call of SendPortHelper (System.Management, which Mono leaves unimplemented):
// MSBTS_SendPort's UnEnlist marks the send port unenlisted (Bound) in the management database file of
// the ExplorerOM stand-in.
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.BizTalk.ExplorerOM;

namespace System.Management
{
    public class ObjectGetOptions
    {
    }

    public class ManagementObject : IDisposable
    {
        private readonly string _path;

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
        {
            _path = pathString;
        }

        public object InvokeMethod(string methodName, object inParameters, object options)
        {
            var keys = Regex.Matches(_path, @"(\w+)='([^']*)'").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            if (!_path.StartsWith("MSBTS_SendPort.") || methodName != "UnEnlist")
            {
                throw new NotSupportedException(string.Format("{0} on {1}", methodName, _path));
            }

            var database = keys["MgmtDbNameOverride"];
            var applications = ManagementDatabase.Load(database);
            foreach (var port in applications.SelectMany(app => app.SendPorts).Where(port => port.Name == keys["Name"]))
            {
                port.Status = PortStatus.Bound;
            }
            ManagementDatabase.Save(database, applications);
            return null;
        }

        // No WMI connection is held, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
