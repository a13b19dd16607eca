/*
 * Wraps an internal helper to move Service Bus entities between a namespace and a file, and to
 * create, delete and rename namespaces. Each instance method builds a new ServiceBusHelperInternal
 * from the stored connection string, so changing the string affects only later calls. Import reads
 * the whole file as text and passes it on, while export gets text back and writes it out. The
 * static namespace methods take a subscription id and a management certificate, and turn any
 * response other than OK into an ApplicationException.
 */
using DorveTec.Azure.SB.Utilities.Internal;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace DorveTec.Azure.SB.Utilities
{
    public class ServiceBusHelper
    {
        /// <summary>
        /// Read again by every instance method and not validated here.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">The Service Bus namespace connection string</param>
        public ServiceBusHelper(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Imports the Service Bus entities from the import file to the destination namespace specified by the connection string
        /// </summary>
        /// <param name="pathToImport"></param>
        public void ImportEntities(string pathToImport)
        {
            // A null or missing path makes File.Exists return false, so the call fails before any
            // connection object is built.
            if (!File.Exists(pathToImport))
                throw new ApplicationException("The import file does not exist");

            ServiceBusHelperInternal serviceBusHelper = new ServiceBusHelperInternal(ConnectionString);
            //imports the exisitng entity
            var settingsString = File.ReadAllText(pathToImport);
            serviceBusHelper.ImportEntities(settingsString);
        }

        /// <summary>
        /// Exports the existing namespace entities to the file specified
        /// </summary>
        /// <param name="exportPath"></param>
        public void ExportEntities(string exportPath)
        {
            ServiceBusHelperInternal serviceBusHelper = new ServiceBusHelperInternal(ConnectionString);

            //exports existing entity
            var settingsString = serviceBusHelper.ExportEntities(exportPath);
            // Overwrites any existing file at the same path that was given to the internal export
            // call.
            File.WriteAllText(exportPath, settingsString);

        }

        /// <summary>
        /// Deletes all entities in the namespace specified by the connection string
        /// </summary>
        public void DeleteAllNamespaceEntities()
        {
            ServiceBusHelperInternal serviceBusHelper = new ServiceBusHelperInternal(ConnectionString);
            // The three deletions run in sequence, so if one throws, the later entity kinds are
            // left in place.
            serviceBusHelper.DeleteAllNotificationHubs();
            serviceBusHelper.DeleteAllQueues();
            serviceBusHelper.DeleteAllTopics();
        }

        public static void CreateNamespace(string subscriptionId, string namespaceName, X509Certificate2 managementCert, string region)
        {
            var response = ServiceBusHelperInternal.CreateNamespace(subscriptionId, managementCert, namespaceName, region);
            // The response is a status name compared as a string, so only an exact "OK" counts as
            // success.
            if (response == HttpStatusCode.OK.ToString())
            {
                ServiceBusHelperInternal.WriteToLog("Success", true);
                DateTime endTime = DateTime.Now.AddMinutes(10);
                bool namespaceStatus = false;
                // The loop polls every 30 seconds until a 10-minute deadline, which gives about 21
                // checks before it gives up.
                while (DateTime.Now <= endTime)
                {
                    namespaceStatus = ServiceBusHelperInternal.IsNamespaceActive(subscriptionId, managementCert, namespaceName);
                    if (namespaceStatus)
                    {
                        break;
                    }
                    Thread.Sleep(new TimeSpan(0, 0, 30));
                }

                // This throws even though the create request itself returned OK, because the
                // namespace never became active in time.
                if (!namespaceStatus)
                    throw new ApplicationException("The namespace is not active");
            }
            else
            {
                if (response == HttpStatusCode.Forbidden.ToString())
                    throw new ApplicationException("Http 401 Not Authorized returned");
                // The returned string is put into the message as it is, so any unexpected value is
                // reported to the caller.
                throw new ApplicationException(string.Format("Http {0} returned", response));
            }
        }

        public static void DeleteNamespace(string subscriptionId, string namespaceName, X509Certificate2 managementCert)
        {
            var response = ServiceBusHelperInternal.DeleteNamespace(subscriptionId, managementCert, namespaceName);
            if (response == HttpStatusCode.OK.ToString())
                ServiceBusHelperInternal.WriteToLog("Success", true);
            else
            {
                if (response == HttpStatusCode.Forbidden.ToString())
                    throw new ApplicationException("Http 401 Not Authorized returned");
                throw new ApplicationException(string.Format("Http {0} returned", response));
            }
        }

        public static string ModifyServiceBusNamespaceName(string namespaceName)
        {
            string namespaceNameNew = namespaceName;
            // Only this exact token is replaced. For example, "sb-@@LocalMachineName@@" on a
            // machine named DEV01 becomes "sb-DEV01", and a null name throws here.
            namespaceNameNew = namespaceNameNew.Replace("@@LocalMachineName@@", Environment.MachineName);
            return namespaceNameNew;
        }
    }
}
