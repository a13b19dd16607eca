/*
 * Maps message type names to a messaging client name and a routing key, read from the
 * dorvetec.servicebus.client.routing.messagetype section of the application configuration. The
 * section holds a collection of per-type elements plus section-wide defaults, which
 * MessageTypeRouter returns when no element matches. Each element's messageType is the key for
 * exact lookups, and the router's RegEx methods also read it as a regular expression.
 */
using System.Configuration;

namespace DorveTec.ServiceBus.Client.Configuration
{
    public class MessageTypeRoutingConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Calls GetSection on every access. When the section is absent it logs a warning and
        /// returns null, and the router then treats the message as having no route.
        /// </summary>
        public static MessageTypeRoutingConfiguration Current
        {
            get
            {
                var config =
                    ConfigurationManager.GetSection("dorvetec.servicebus.client.routing.messagetype") as MessageTypeRoutingConfiguration;
                if (config == null)
                {
                    Logger.Instance.Warn("The dorvetec.servicebus.client.routing.messagetype configuration section has not been specified");
                }
                return config;
            }
        }

        [ConfigurationProperty("messageTypeRouting")]
        public MessageTypeRoutingCollection MessageTypeRouting
        {
            get { return (MessageTypeRoutingCollection)this["messageTypeRouting"]; }
        }

        [ConfigurationProperty("defaultRoutingKey", IsRequired = false)]
        public string DefaultRoutingKey
        {
            get { return (string)this["defaultRoutingKey"]; }
        }

        [ConfigurationProperty("defaultMessageClientName", IsRequired = false)]
        public string DefaultMessageClientName
        {
            get { return (string)this["defaultMessageClientName"]; }
        }
    }

    public class MessageTypeRoutingElement : ConfigurationElement
    {
        [ConfigurationProperty("messageType", IsRequired = true, IsKey = true)]
        public string MessageType
        {
            get { return (string)this["messageType"]; }
        }

        [ConfigurationProperty("messageClientName", IsRequired = false)]
        public string MessageClientName
        {
            get { return (string)this["messageClientName"]; }
        }

        [ConfigurationProperty("routingKey", IsRequired = false)]
        public string RoutingKey
        {
            get { return (string)this["routingKey"]; }
        }
    }

}
