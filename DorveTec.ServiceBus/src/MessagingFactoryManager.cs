using System.Collections.Concurrent;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus
{
    /// <summary>
    /// Shares one MessagingFactory per connection string across all message processors.
    /// </summary>
    public class MessagingFactoryManager
    {
        private static readonly ConcurrentDictionary<string, MessagingFactory> _messagingFactories =
            new ConcurrentDictionary<string, MessagingFactory>();

        private static object _myLock = new object();

        public static MessagingFactory GetMessagingFactory(string connectionString)
        {
            // A ConcurrentDictionary can be read outside the lock while another thread adds to it.
            if (_messagingFactories.ContainsKey(connectionString))
            {
                return _messagingFactories[connectionString];
            }
            else
            {
                lock (_myLock)
                {
                    // Checked again under the lock so two threads racing on a new connection
                    // string do not both create a factory.
                    if (_messagingFactories.ContainsKey(connectionString))
                        return _messagingFactories[connectionString];
                    var messagingFactory = MessagingFactory.CreateFromConnectionString(connectionString);
                    _messagingFactories.TryAdd(connectionString, messagingFactory);
                    return messagingFactory;

                }
            }
          
        }
    }
}
