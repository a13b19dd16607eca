using System.Collections.Generic;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus
{
    /// <summary>
    /// Shares one MessagingFactory per connection string across all message processors.
    /// </summary>
    public class MessagingFactoryManager
    {
        private static readonly Dictionary<string, MessagingFactory> _messagingFactories =
            new Dictionary<string, MessagingFactory>();

        private static object _myLock = new object();

        public static MessagingFactory GetMessagingFactory(string connectionString)
        {
            // This read is outside the lock while another thread may be adding to the Dictionary.
            if (_messagingFactories.ContainsKey(connectionString))
            {
                return _messagingFactories[connectionString];
            }
            else
            {
                lock (_myLock)
                {
                    // Checked again under the lock so two threads racing on a new connection
                    // string do not both create a factory, which would make Add throw on the
                    // duplicate key.
                    if (_messagingFactories.ContainsKey(connectionString))
                        return _messagingFactories[connectionString];
                    var messagingFactory = MessagingFactory.CreateFromConnectionString(connectionString);
                    _messagingFactories.Add(connectionString, messagingFactory);
                    return messagingFactory;

                }
            }
          
        }
    }
}
