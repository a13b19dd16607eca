/*
 * Base for the message exchange clients. It resolves a messaging factory and a MessageSender for
 * one target entity, and holds the serialization format, a one-minute default Timeout and a
 * Properties dictionary that subclasses copy onto each outgoing message. One constructor reads
 * everything from a named client entry in ServiceBusConfiguration, and the other takes a
 * connection string and path directly. AddRoutingKey and the identity setters write into
 * Properties, so they must run before a subclass copies the properties onto a message.
 */
using System;
using System.Collections.Generic;
using DorveTec.ServiceBus.Client.Configuration;
using DorveTec.ServiceBus.Client.MEP;
using DorveTec.ServiceBus.Client.Routing;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;
using System.Configuration;


namespace DorveTec.ServiceBus.Client.MEP
{
    public abstract class BaseMessagingClient
    {
        protected MessagingFactory Factory;
        protected MessageSender Sender;
        protected SerializationFormat Format;
        protected string ConnectionString;
        protected string Path;
        protected MessagingClientElement Config;
        protected string ContentType;

        public Dictionary<string, object> Properties { get; set; }

        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Config.ConnectionString holds the name of an entry in the connectionStrings section, not
        /// the string itself. The sender targets Config.SendToMessagingEntity, which also becomes
        /// Path.
        /// </summary>
        public BaseMessagingClient(string clientName)
        {
            Config = ServiceBusConfiguration.Current.MessagingClients[clientName];
            if (Config == null)
            {
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException(String.Format("There is no settings for client name {0}", clientName));
            }
            var connectionString = ConfigurationManager.ConnectionStrings[Config.ConnectionString].ConnectionString;
            
            ConnectionString = connectionString;
            Factory = MessagingFactoryManager.GetMessagingFactory(connectionString);
            Sender = Factory.CreateMessageSender(Config.SendToMessagingEntity);
            Format = Config.SerializationFormat;
            Path = Config.SendToMessagingEntity;
            Timeout = new TimeSpan(0, 1, 0);
            Properties = new Dictionary<string, object>();
        }
        /// <summary>
        /// Sets ContentType, which the named constructor does not. It leaves Config unset, so code
        /// that reads Config, such as AddRoutingKey, needs an instance built by the named
        /// constructor.
        /// </summary>
        public BaseMessagingClient(string connectionString, string path, SerializationFormat format = SerializationFormat.Json)
        {
            ConnectionString = connectionString;
            Factory = MessagingFactoryManager.GetMessagingFactory(connectionString);
            Sender = Factory.CreateMessageSender(path);
            Format = format;
            Path = path;
            ContentType = Serializer.GetContentType(format);
            Timeout = new TimeSpan(0, 1, 0);
            Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Does nothing unless the client entry enables LookupMessageTypeRoutingKey. A null or
        /// empty key leaves any earlier RoutingKey in Properties as it is. Otherwise the key
        /// overwrites it; for example, a type mapped to "orders" gives Properties["RoutingKey"] =
        /// "orders".
        /// </summary>
        protected void AddRoutingKey(string messageType)
        {
            if (Config.LookupMessageTypeRoutingKey)
            {
                var router = new MessageTypeRouter();
                var key = router.GetMessageRoutingKey(messageType);
                if (String.IsNullOrEmpty(key))
                {
                    return;
                }
                if (Properties.ContainsKey("RoutingKey"))
                {
                    Properties["RoutingKey"] = key;
                }
                else
                {
                    Properties.Add("RoutingKey", key);
                }
            }
        }
        
        public string Username
        {
            set { ContextProperties.AddProperty(Properties, "Identity-Username", value); }
        }

        public string IdentityType
        {
            set { ContextProperties.AddProperty(Properties, "Identity-Type", value); }
        }

        public string IdentityActAs
        {
            set { ContextProperties.AddProperty(Properties, "Identity-ActAs", value); }
        }
    }
}
