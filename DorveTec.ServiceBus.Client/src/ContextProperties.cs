using System.Collections.Generic;

namespace DorveTec.ServiceBus.Client
{
    /// <summary>
    /// Sets the context values, such as the identity, that go out as message properties.
    /// </summary>
    public static class ContextProperties
    {
        /// <summary>
        /// Adds the key, or overwrites the value it already has.
        /// </summary>
        public static void AddProperty(Dictionary<string, object> properties, string key, object value)
        {
            properties[key] = value;
        }
    }
}
