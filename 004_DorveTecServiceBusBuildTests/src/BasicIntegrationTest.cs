/*
 * Creates a Service Bus namespace with a management certificate, adds a full shared access rule at
 * its root, imports entities from XML, exports them, then deletes the entities and the namespace.
 * Each step uses the name and rule set up before it.
 */
using DorveTec.ServiceBus.Build.Utilities;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Security.Cryptography.X509Certificates;

namespace DorveTec.ServiceBus.Build.Tests
{
    [TestClass]
    public class BasicIntegrationTest
    {
        [TestMethod]
        public void BasicTest()
        {
            string servicebusNamespaceName = "{Namespace}-@@LocalMachineName@@";
            const string rootKey = "{key}";
            const string certFile = @"..\..\..\SBTesting.pfx";
            const string subscriptionId = @"{SubscriptionID}";
            string password = "password";

            // SharedAccessKeyName must match the "DevRule" rule created below, or the helper
            // cannot authenticate.
            string serviceBusConnectionString = "Endpoint=sb://{0}.servicebus.windows.net/;SharedAccessKeyName=DevRule;SharedAccessKey={1}";
            var entityXmlPath = @"..\..\..\SB_Entities.xml";

            var exportEntitiesSavePath = "Export_Entities.xml";

            // The modified name is used for the endpoint, creation and deletion alike.
            servicebusNamespaceName = ServiceBusHelper.ModifyServiceBusNamespaceName(servicebusNamespaceName);
            serviceBusConnectionString = string.Format(serviceBusConnectionString, servicebusNamespaceName, rootKey);

            // Authenticates the namespace creation, rule and deletion calls.
            X509Certificate2 certificate = ManagementCertificateHelper.LoadFromFile(certFile, password);

            ServiceBusHelper.CreateNamespace(subscriptionId, servicebusNamespaceName, certificate, "North Europe");

            SharedAccessSecretHelper.CreateFullSASRuleOnNamespaceRoot(subscriptionId, certificate, servicebusNamespaceName, "DevRule", rootKey);

            var helper = new ServiceBusHelper(serviceBusConnectionString);
            
            helper.ImportEntities(entityXmlPath);
            
            // Runs after import, so the export includes the imported entities.
            helper.ExportEntities(exportEntitiesSavePath);

            helper.DeleteAllNamespaceEntities();
            
            ServiceBusHelper.DeleteNamespace(subscriptionId, servicebusNamespaceName, certificate);

        }
    }
}
