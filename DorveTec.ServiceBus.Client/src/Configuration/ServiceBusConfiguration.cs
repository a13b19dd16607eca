/*
 * Exposes the "dorvetec.servicebus.client" configuration section and its collection of named
 * messaging clients, which the client constructors index by client name.
 */
using System.Configuration;

namespace DorveTec.ServiceBus.Client.Configuration
{
    /// <summary>
    /// Root section read from "dorvetec.servicebus.client" in the application configuration.
    /// </summary>
    public class ServiceBusConfiguration : ConfigurationSection
    {
        public static ServiceBusConfiguration Current
        {
            get
            {
                // The "as" cast yields null both when the section is absent and when it is
                // registered with another handler type.
                var sbConfig =
                    ConfigurationManager.GetSection("dorvetec.servicebus.client") as
                    ServiceBusConfiguration;

                // A missing section is only logged here; callers receive null and must handle it
                // themselves.
                if (sbConfig == null)
                {
                    Logger.Instance.Warn("The dorvetec.servicebus.client configuration section has not been specified");
                }

                return sbConfig;
            }
        }

        [ConfigurationProperty("clients")]
        public MessagingClientCollection MessagingClients
        {
            get { return (MessagingClientCollection)base["clients"]; }
        }
    }
}
