/*
 * Reads the LogMessageBodies switch from appSettings each time the property is accessed.
 */
using System.Configuration;
using DorveTec.ServiceBus.Compression;
using DorveTec.ServiceBus.Extensions;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus
{
    public class Config
    {
        public static bool LogMessageBodies
        {
            get
            {
                string configValue = ConfigurationManager.AppSettings["DorveTec.ServiceBus.LogMessageBodies"];
                bool result = false;
                // TryParse accepts "true" or "false" in any letter case. A missing key gives null,
                // which fails to parse, so a warning is logged and false is returned.
                bool parsed = bool.TryParse(configValue, out result);

                if (!parsed)
                {
                    Logger.Instance.Warn(string.Format("The {0} config key should be a boolean value", configValue));
                    return false;
                }
                return result;
            }
        }
    }
}
