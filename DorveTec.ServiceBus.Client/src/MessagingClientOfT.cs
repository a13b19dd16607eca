/*
 * Narrows the messaging client to one message type by adding Send(T) on top of the base Send, with
 * constructors that pass their arguments straight to the base ones.
 */
using System.ServiceModel;
using DorveTec.ServiceBus.Client.Configuration;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client
{
    public class MessagingClient<T> : MessagingClient
    {
        /// <summary>
        /// The client named by the routing section's defaultMessageClientName.
        /// </summary>
        public MessagingClient()
            : base(MessageTypeRoutingConfiguration.Current.DefaultMessageClientName)
        {
        }

        /// <summary>
        /// Reads the named client entry, exactly as the base constructor does.
        /// </summary>
        public MessagingClient(string clientName)
            : base(clientName)
        {

        }

        public MessagingClient(string connectionString,
                               string path,
                               SerializationFormat format = SerializationFormat.SoapMessageDataContract)
            : base(connectionString, path, format)
        {
        }

        /// <summary>
        /// Passing null as the second argument binds to the base Send(object, Dictionary), so no
        /// custom properties are attached.
        /// </summary>
        public void Send(T message)
        {
            Send(message, null);
        }
    }
}
