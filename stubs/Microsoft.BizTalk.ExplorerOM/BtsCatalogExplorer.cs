// Stand-in for BizTalk Server's ExplorerOM (BizTalk Server is a host program, not rebuilt here): the
// management database named in the connection string is a small XML file of applications with their
// orchestrations and send ports, in the folder named by the BIZTALK_LOCAL_ROOT environment variable
// (default: biztalk-local under the temp folder), for example biztalkmgmtdb.xml:
//   <ManagementDatabase>
//     <Application Name="Orders">
//       <Orchestration FullName="Orders.Process" Status="Enlisted" />
//       <SendPort Name="Orders.Out" Status="Stopped" />
//     </Application>
//   </ManagementDatabase>
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.BizTalk.ExplorerOM
{
    public enum OrchestrationStatus
    {
        Unenlisted = 1,
        Enlisted = 2,
        Started = 3
    }

    public enum PortStatus
    {
        Bound = 1,
        Stopped = 2,
        Started = 3
    }

    public class BtsOrchestration
    {
        public string FullName { get; internal set; }

        public OrchestrationStatus Status { get; set; }
    }

    public class SendPort
    {
        public string Name { get; internal set; }

        public PortStatus Status { get; set; }
    }

    public class Application
    {
        public string Name { get; internal set; }

        public List<BtsOrchestration> Orchestrations { get; internal set; }

        public List<SendPort> SendPorts { get; internal set; }
    }

    public class BtsCatalogExplorer : IDisposable
    {
        private List<Application> _applications;

        public string ConnectionString { get; set; }

        public List<Application> Applications
        {
            get { return _applications ?? (_applications = ManagementDatabase.Load(DatabaseName)); }
        }

        public void SaveChanges()
        {
            ManagementDatabase.Save(DatabaseName, Applications);
        }

        // The database file is read and written whole in each call, so there is no connection to close.
        public void Dispose()
        {
        }

        private string DatabaseName
        {
            get { return new SqlConnectionStringBuilder(ConnectionString).InitialCatalog; }
        }
    }

    internal static class ManagementDatabase
    {
        public static List<Application> Load(string databaseName)
        {
            return XDocument.Load(FileOf(databaseName)).Root.Elements("Application").Select(app => new Application
            {
                Name = (string)app.Attribute("Name"),
                Orchestrations = app.Elements("Orchestration").Select(o => new BtsOrchestration
                {
                    FullName = (string)o.Attribute("FullName"),
                    Status = (OrchestrationStatus)Enum.Parse(typeof(OrchestrationStatus), (string)o.Attribute("Status"))
                }).ToList(),
                SendPorts = app.Elements("SendPort").Select(p => new SendPort
                {
                    Name = (string)p.Attribute("Name"),
                    Status = (PortStatus)Enum.Parse(typeof(PortStatus), (string)p.Attribute("Status"))
                }).ToList()
            }).ToList();
        }

        public static void Save(string databaseName, List<Application> applications)
        {
            new XElement("ManagementDatabase", applications.Select(app => new XElement("Application",
                new XAttribute("Name", app.Name),
                app.Orchestrations.Select(o => new XElement("Orchestration", new XAttribute("FullName", o.FullName), new XAttribute("Status", o.Status))),
                app.SendPorts.Select(p => new XElement("SendPort", new XAttribute("Name", p.Name), new XAttribute("Status", p.Status))))))
                .Save(FileOf(databaseName));
        }

        private static string FileOf(string databaseName)
        {
            var root = Environment.GetEnvironmentVariable("BIZTALK_LOCAL_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "biztalk-local");
            }
            return Path.Combine(root, databaseName.ToLowerInvariant() + ".xml");
        }
    }
}
