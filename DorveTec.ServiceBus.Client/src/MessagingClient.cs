/*
 * Serializes objects and sends them as brokered messages to a single Service Bus entity, either as
 * plain messages with optional custom properties or as replies addressed to a requester's session.
 * Both constructors fill the same protected fields (factory, sender, format, connection string,
 * path), which the request/response and scatter-gather subclasses reuse to send and to open their
 * own receivers. Every message is labelled with its data contract identity, so the receiving side
 * can tell the type from the Label.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using DorveTec.ServiceBus.Client.Configuration;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client
{
    public class MessagingClient
    {
        /// <summary>
        /// Set once by either constructor and shared with subclasses, which create receivers and
        /// queue clients from the same factory.
        /// </summary>
        protected MessagingFactory Factory;
        protected MessageSender Sender;
        protected SerializationFormat Format;
        protected string ConnectionString;
        protected string Path;

        /// <summary>
        /// The client name selects an entry in the configuration section; that entry's
        /// connectionString value is then looked up in connectionStrings to get the actual
        /// connection string.
        /// </summary>
        public MessagingClient(string clientName)
        {
            var config = ServiceBusConfiguration.Current.MessagingClients[clientName];

            if (config == null)
            {
                // Reached when the section exists but has no entry with this name.
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException(string.Format("There is no settings for client name {0}", clientName));
            }

            var connString = ConfigurationManager.ConnectionStrings[config.ConnectionString].ConnectionString;
            ConnectionString = connString;

            Factory = MessagingFactoryManager.GetMessagingFactory(connString);
            Sender = Factory.CreateMessageSender(config.SendToMessagingEntity);
            Format = config.SerializationFormat;
            Path = config.SendToMessagingEntity;
        }

        /// <summary>
        /// Builds the client without reading configuration, so the connection string and entity
        /// path are used as given.
        /// </summary>
        public MessagingClient(string connectionString, string path, SerializationFormat format = SerializationFormat.SoapMessageDataContract)
        {
            ConnectionString = connectionString;
            Factory = MessagingFactoryManager.GetMessagingFactory(connectionString);
            Sender = Factory.CreateMessageSender(path);
            Format = format;
            Path = path;
        }

        /// <summary>
        /// The Label is computed before any serialization, so a message without a DataContract
        /// attribute throws before anything is sent.
        /// </summary>
        public void Send(object message, Dictionary<string, object> properties = null)
        {
            var messageType = GetMessageType(message);
            var ms = new MemoryStream();

            var contentType = Serializer.GetContentType(Format);

            Serializer.Serialize(ms, message, Format);

            var sbMsg = new BrokeredMessage(ms) { ContentType = contentType, Label = messageType };

            // Each caller property becomes a user property on the brokered message; null means
            // none are added.
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    sbMsg.Properties.Add(new KeyValuePair<string, object>(property.Key, property.Value));
                }
            }

            Sender.Send(sbMsg);
        }

        /// <summary>
        /// Sets SessionId to the requester's reply session, so a receiver holding that session on a
        /// session-enabled queue gets this reply. IsError is always added; ErrorSource and ErrorId
        /// are added only when isError is true. The request/response and scatter-gather clients
        /// read these same property names.
        /// </summary>
        public void SendResponseMessage(object message,
                                            string replyToSessionId,
                                            bool isError = false,
                                            string errorSource = "",
                                            string errorId = "")
        {
            var messageType = string.Empty;

            // A string reply has no DataContract attribute, so it gets the fixed label "string"
            // instead of going through GetMessageType.
            if (message is string)
                messageType = "string";
            else
                messageType = GetMessageType(message);

            var ms = new MemoryStream();

            var contentType = Serializer.GetContentType(Format);

            Serializer.Serialize(ms, message, Format);

            var sbMsg = new BrokeredMessage(ms)
            {
                SessionId = replyToSessionId,
                ContentType = contentType,
                Label = messageType,
                ReplyToSessionId = replyToSessionId
            };

            sbMsg.Properties.Add("IsError", isError);

            if (isError)
            {
                sbMsg.Properties.Add("ErrorSource", errorSource);
                sbMsg.Properties.Add("ErrorId", errorId);
            }

            Sender.Send(sbMsg);
        }

        /// <summary>
        /// Builds the label from the first DataContract attribute, e.g. Namespace "urn:shop" and
        /// Name "Order" give "urn:shop#Order". A type without the attribute throws, so every sent
        /// message type must carry it.
        /// </summary>
        protected string GetMessageType(object message)
        {
            var attribs = message.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);

            if (attribs == null || attribs.Length == 0)
                throw new System.ApplicationException("No message type attributes specified");

            var dca = attribs[0] as DataContractAttribute;

            if (dca == null)
                throw new System.ApplicationException("The data contract attribute is not specified");

            return string.Format("{0}#{1}", dca.Namespace, dca.Name);
        }

    }
}
