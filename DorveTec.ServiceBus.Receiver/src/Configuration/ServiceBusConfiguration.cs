using System;
using System.Configuration;

namespace DorveTec.ServiceBus.Receiver.Configuration
{
    /// <summary>
    /// Collection of listener elements keyed by listener name, so two listeners with the same name
    /// in the same section are treated as one entry by the configuration system.
    /// </summary>
    public class ListenerCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Indexer to get an individual listener
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ListenerElement this[int index]
        {
            // Index is positional in the order the elements appear in the config file; an index
            // past the end fails inside BaseGet rather than returning null.
            get { return (ListenerElement)BaseGet(index); }
        }

        /// <summary>
        /// Indexer to get a listener by name
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new ListenerElement this[string key]
        {
            // Hides the base string indexer so callers get a typed element; an unknown name gives
            // null, not an exception.
            get { return (ListenerElement)BaseGet(key); }
        }

        /// <summary>
        /// Returns a new listener element
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for every element read from the file, so every
            // entry must be a ListenerElement.
            return new ListenerElement();
        }

        /// <summary>
        /// Returns a key for a listener
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // The name is the key, which is why it is marked IsKey and IsRequired on the element.
            return ((ListenerElement)element).Name;
        }
    }

    /// <summary>
    /// Declares an Azure NET Server Bus Receiver
    /// </summary>
    public class ListenerElement : ConfigurationElement
    {
        /// <summary>
        /// Returns the name of the listener
        /// </summary>
        [ConfigurationPropertyAttribute("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            // Required key of the listener; the collection uses it to look up and de-duplicate
            // listeners.
            get { return (string)base["name"]; }
        }

        /// <summary>
        /// Returns the Azure Bus connection string name
        /// </summary>
        [ConfigurationPropertyAttribute("connectionStringName", IsRequired=true)]
        public string ConnectionStringName
        {
            // Holds the name of a connection string entry, not the connection string itself.
            get { return (string)base["connectionStringName"]; }
        }

        /// <summary>
        /// Returns a queue or topic
        /// </summary>
        [ConfigurationPropertyAttribute("messagingEntity", IsRequired = true)]
        public string MessagingEntity
        {
            // Queue or topic path the listener receives from.
            get { return (string)base["messagingEntity"]; }
        }

        /// <summary>
        /// Returns the no threads to use to process messages on the entity
        /// </summary>
        [ConfigurationPropertyAttribute("noThreads", IsRequired = true)]
        public int NoThreads
        {
            // Required, so a listener element without noThreads fails when the section is loaded;
            // no range check is done here, so zero or negative values pass through unchanged.
            get { return (int)base["noThreads"]; }
        }
    }

    /// <summary>
    /// Collection of handler mappings keyed by message type, so each message type maps to at most
    /// one handler class.
    /// </summary>
    public class MessageHandlerCollection : ConfigurationElementCollection
    {
         /// <summary>
        /// Indexer to get an individual listener
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public MessageHandlerElement this[int index]
        {
            // Positional access in config file order.
            get { return (MessageHandlerElement)BaseGet(index); }
        }

        /// <summary>
        /// Indexer to get a message handler by the message type
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new MessageHandlerElement this[string key]
        {
            // Lookup by message type string; an unmapped type returns null, which callers must
            // handle.
            get { return (MessageHandlerElement)BaseGet(key); }
        }

        /// <summary>
        /// Returns a new listener element
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Every child element of messageHandlers is read as a MessageHandlerElement.
            return new MessageHandlerElement();
        }

        /// <summary>
        /// Returns a key for a message handler
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // The message type is the key, so it must match exactly the type string carried by
            // incoming messages.
            return ((MessageHandlerElement)element).MessageType;
        }
    }

    /// <summary>
    /// Declares an Azure NET Server Bus to Handler Mapping
    /// </summary>
    public class MessageHandlerElement : ConfigurationElement
    {
        /// <summary>
        /// Message Type
        /// </summary>
        [ConfigurationPropertyAttribute("messageType", IsKey = true, IsRequired = true)]
        public string MessageType
        {
            // Must match the XsdMessageType exported by a handler, for example the diagnostics
            // type strings ending in a fragment such as #TwoWaySuccessRequest.
            get { return (string)base["messageType"]; }
        }

        /// <summary>
        /// Returns the full class name of the message handler
        /// </summary>
        [ConfigurationPropertyAttribute("fullClassName", IsRequired = true)]
        public string FullClassName
        {
            // Full class name of the handler to use for this message type.
            get { return (string)base["fullClassName"]; }
        }
    }

    /// <summary>
    /// Application Configuration Section Handler
    /// </summary>
    public class ServiceBusConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Returns the global Service Bus Configuration element.
        /// </summary>
        public static ServiceBusConfiguration Current
        {
            // Reads the section on every call; returns null when the section is absent, so every
            // caller must check for null.
            get
            {
                // Because ASP.NET caches configuration sections and checks the underlying config files we don't need to do anything to cacheconfiguration results.
                var configuration = ConfigurationManager.GetSection("dorvetec.servicebus.receiver") as ServiceBusConfiguration;

                // A missing section is only logged as a warning, not thrown, so startup carries on
                // without configuration.
                if (configuration == null)
                {
                    Logger.Instance.Warn("The dorvetec.servicebus configuration section has not been specified");                    
                }

                // May be null here.
                return configuration;
            }
        }

        /// <summary>
        /// Name of the default message handler
        /// </summary>
        [ConfigurationPropertyAttribute("defaultMessageHandler")]
        public string DefaultMessageHandler
        {
            // Optional attribute; when it is absent the value is null.
            get { return (string)base["defaultMessageHandler"]; }
        }

        /// <summary>
        /// Maximum number of times to retry a message.  No sense retrying this infinitely as if it's the head of the queue then it blocks the entire queue.
        /// Messages with exceed operations should arrive on the bus as a dead letter queue.
        /// </summary>
        [ConfigurationPropertyAttribute("defaultMaxRetries")]
        public int DefaultMaxRetries
        {
            // Optional attribute; when it is absent the int default of zero is returned.
            get { return (int)base["defaultMaxRetries"]; }
        }

        /// <summary>
        /// Declares all the different message to handler mappings
        /// </summary>
        [ConfigurationPropertyAttribute("messageHandlers")]
        public MessageHandlerCollection MessageHandlers
        {
            // Optional element; the configuration system supplies an empty collection when it is
            // absent.
            get { return (MessageHandlerCollection)base["messageHandlers"]; }
        }

        /// <summary>
        /// Declares all the different service bus listeners
        /// </summary>
        [ConfigurationPropertyAttribute("listeners")]
        public ListenerCollection Listeners
        {
            // Optional element; the configuration system supplies an empty collection when it is
            // absent.
            get { return (ListenerCollection)base["listeners"]; }
        }
    }
}
