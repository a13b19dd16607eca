/*
 * Runs a full Service Bus lifecycle against a live subscription: it loads a management
 * certificate, creates a namespace, adds a DevRule shared access rule, imports entities from XML,
 * exports them again, deletes every entity and then deletes the namespace. The order matters,
 * because the connection string names the DevRule key that only exists after the rule step.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using DorveTec.ServiceBus.Build.Utilities;
using System.Security.Cryptography.X509Certificates;

namespace DorveTec.ServiceBus.Build.Tests
{
    [TestClass]
    public class BasicIntegrationTest
    {
        public BasicIntegrationTest()
        {         
        }

        [TestMethod]
        public void BasicTest()
        {
            /*parameters*/
            var serviceBusNamespace = "DorveTec-Test3-@@LocalMachineName@@";
            var ownerCredential = "<SHARED_ACCESS_KEY>";
            // These relative paths resolve against the test run's working directory.
            var managementCertificate = @"..\..\..\SBTesting.pfx";
            var subscriptionId = "<SUBSCRIPTION_ID>";
            var pwd = "password"; //password for pfx
            var connectionString = "Endpoint=sb://{0}.servicebus.windows.net/;SharedAccessKeyName=DevRule;SharedAccessKey={1}";
            var importEntitiesFile = @"..\..\..\SB_Entities.xml";
            var exportEntitiesFile = "Export_Entities.xml";

            // The name is rewritten before formatting, so the endpoint and the management calls
            // use the same final namespace name.
            serviceBusNamespace = ServiceBusHelper.ModifyServiceBusNamespaceName(serviceBusNamespace);
            connectionString = string.Format(connectionString, serviceBusNamespace, ownerCredential);

            //load management certificate
            X509Certificate2 credentials = ManagementCertificateHelper.LoadFromFile(managementCertificate, pwd);
            
            //create a namespace
            ServiceBusHelper.CreateNamespace(subscriptionId, serviceBusNamespace, credentials, "North Europe");

            //add full rights
            SharedAccessSecretHelper.CreateFullSASRuleOnNamespaceRoot(subscriptionId, credentials, serviceBusNamespace, "DevRule", ownerCredential);

            // Entity work authenticates with the connection string, not the certificate.
            var helper = new ServiceBusHelper(connectionString);
            helper.ImportEntities(importEntitiesFile);
            helper.ExportEntities(exportEntitiesFile);
            helper.DeleteAllNamespaceEntities();
            //remove a namespace
            ServiceBusHelper.DeleteNamespace(subscriptionId, serviceBusNamespace, credentials);
        }
    }
}
