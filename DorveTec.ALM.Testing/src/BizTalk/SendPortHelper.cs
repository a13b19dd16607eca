using System.Linq;
using Microsoft.BizTalk.ExplorerOM;

namespace DorveTec.ALM.Testing.BizTalk
{
    /// <summary>
    /// Static helpers that change send port state in the BizTalk management database through
    /// ExplorerOM.
    /// </summary>
    public class SendPortHelper
    {
        /// <summary>
        /// Default used when no connection string is passed: the local server with Windows
        /// authentication.
        /// </summary>
        private const string BtsConnection = "Server=.;Database=biztalkmgmtdb;integrated security=sspi;";
        
        /// <summary>
        ///     Start all the ports in a BizTalk application
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="connectionString">Connection string for the BizTalk management database</param>
        public static void StartAllSendPorts(string applicationName, string connectionString = BtsConnection)
        {
            using (var catalog = new BtsCatalogExplorer { ConnectionString = connectionString })
            {
                // The query is lazy, so ports are read from the catalog while the loop below runs; an
                // unknown application name yields no ports and nothing is saved.
                var queryPort =
                    from application in catalog.Applications.Cast<Application>()
                    where application.Name == applicationName
                    from sendPort in
                        application.SendPorts.Cast<SendPort>()
                            .Where(sendPort => sendPort.Status != PortStatus.Started)
                    select sendPort;

                // Ports already started are filtered out, so calling this twice does no extra saves.
                foreach (var sendPort in queryPort)
                {
                    sendPort.Status = PortStatus.Started;
                    // Saving after each port commits them one at a time; if one port fails to start,
                    // the ports before it stay started.
                    catalog.SaveChanges();
                }
            }
        }

        /// <summary>
        ///     Stop all the ports in a BizTalk application
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="connectionString">Connection string for the BizTalk management database</param>
        public static void StopAllSendPorts(string applicationName, string connectionString = BtsConnection)
        {
            using (var catalog = new BtsCatalogExplorer { ConnectionString = connectionString })
            {
                // Only ports not already stopped are selected, so an application with every port
                // stopped does nothing.
                var queryPort =
                    from application in catalog.Applications.Cast<Application>()
                    where application.Name == applicationName
                    from sendPort in application.SendPorts.Cast<SendPort>().Where(sendPort => sendPort.Status != PortStatus.Stopped)
                    select sendPort;

                foreach (var sendPort in queryPort)
                {
                    sendPort.Status = PortStatus.Stopped;
                    // Each port is committed separately, so a failure partway through leaves earlier
                    // ports stopped.
                    catalog.SaveChanges();
                }
            }
        }
        
        /// <summary>
        /// Easy way to unenlist a send port 
        /// </summary>
        /// <param name="applicationName">Name of the BizTalk application</param>
        /// <param name="sendPortName">Name of the send port</param>
        /// <param name="connectionString">Connection string for the BizTalk management database</param>
        public static void UnenlistSendPort(string applicationName, string sendPortName, string connectionString = BtsConnection)
        {

            // The catalog is only used to check that the application has a send port with this
            // name; the unenlist itself goes through WMI.
            using (var catalog = new BtsCatalogExplorer { ConnectionString = connectionString })
            {
                foreach (Microsoft.BizTalk.ExplorerOM.Application app in catalog.Applications)
                {
                    if (app.Name == applicationName)
                    {
                        foreach (SendPort port in app.SendPorts)
                        {
                            if (port.Name == sendPortName)
                            {
                                // The WMI key names the server and database of the given connection string.
                                var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
                                string wmiGetString = string.Format("MSBTS_SendPort.MgmtDbNameOverride='{0}'," + "MgmtDbServerOverride='{1}',Name='{2}'", builder.InitialCatalog, builder.DataSource, sendPortName);
                                using (System.Management.ManagementObject obj = new System.Management.ManagementObject(@"root\MicrosoftBizTalkServer",
                                                                                                         wmiGetString, null))
                                {
                                    // Runs the WMI UnEnlist method on the port; a missing port name in the
                                    // application means this is never reached.
                                    obj.InvokeMethod("UnEnlist", null, null);
                                }
                            }
                        }
                    }
                }    
            }
        }
    }
}
