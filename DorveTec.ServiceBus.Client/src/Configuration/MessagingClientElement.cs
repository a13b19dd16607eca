/*
 * Holds the settings for one named messaging client: which connection string to use, which entity
 * to send to, how to serialize, and optional response queue, routing key and compression switches.
 * All values are read through the base indexer, so they reflect what the configuration file
 * supplied, or the declared defaults for the optional ones.
 */
using System.Configuration;
using DorveTec.ServiceBus.Serialization;

namespace DorveTec.ServiceBus.Client.Configuration
{
    public class MessagingClientElement : ConfigurationElement
    {
        /// <summary>
        /// IsKey makes this the value MessagingClientCollection indexes by.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        /// <summary>
        /// This holds the name of an entry in connectionStrings, not the connection string itself;
        /// MessagingClient resolves it through ConfigurationManager.ConnectionStrings.
        /// </summary>
        [ConfigurationProperty("connectionString", IsRequired = true)]
        public string ConnectionString
        {
            get { return (string)this["connectionString"]; }
        }

        [ConfigurationProperty("sendToMessagingEntity", IsRequired = true)]
        public string SendToMessagingEntity
        {
            get { return (string)this["sendToMessagingEntity"]; }
        }

        [ConfigurationProperty("serializationFormat", IsRequired = true)]
        public string SerializationFormatName
        {
            get { return (string)this["serializationFormat"]; }
        }

        public SerializationFormat SerializationFormat
        {
            // Enum.Parse is case sensitive by default, so the text must match a
            // SerializationFormat member exactly; any other value throws ArgumentException each
            // time this is read.
            get { return (SerializationFormat)System.Enum.Parse(typeof(SerializationFormat), SerializationFormatName); }
        }

        /// <summary>
        /// Only the named-client constructor of SessionScatterGatherMessagingClient reads this, and
        /// it rejects a null or empty value.
        /// </summary>
        [ConfigurationProperty("responseQueue", IsRequired = false)]
        public string ResponseQueue
        {
            get { return (string)this["responseQueue"]; }
        }

        /// <summary>
        /// When true, the routing key of the message type, from the routing section, goes out as the
        /// RoutingKey property.
        /// </summary>
        [ConfigurationProperty("lookupMessageTypeRoutingKey", IsRequired = false, DefaultValue = false)]
        public bool LookupMessageTypeRoutingKey
        {
            get { return (bool)this["lookupMessageTypeRoutingKey"]; }
        }

        [ConfigurationProperty("compressBody", IsRequired = false, DefaultValue = false)]
        public bool CompressBody
        {
            get { return (bool)this["compressBody"]; }
        }
    }
}
