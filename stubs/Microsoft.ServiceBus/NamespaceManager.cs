// Stand-in for Azure Service Bus (a server that can't be had here): queue management over the folders
// of LocalBroker.
using System.IO;
using Microsoft.ServiceBus.Messaging;

namespace Microsoft.ServiceBus
{
    public class NamespaceManager
    {
        private readonly LocalBroker _broker;

        private NamespaceManager(LocalBroker broker)
        {
            _broker = broker;
        }

        public static NamespaceManager CreateFromConnectionString(string connectionString)
        {
            return new NamespaceManager(new LocalBroker(connectionString));
        }

        public void CreateQueue(string path)
        {
            Directory.CreateDirectory(_broker.QueueFolder(path));
        }

        public bool QueueExists(string path)
        {
            return Directory.Exists(_broker.QueueFolder(path));
        }

        public void DeleteQueue(string path)
        {
            Directory.Delete(_broker.QueueFolder(path), true);
        }
    }
}
