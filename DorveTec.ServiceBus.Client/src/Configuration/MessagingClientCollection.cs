/*
 * Indexes the configured messaging client entries of a client section by position or by their name
 * attribute, so a lookup such as MessagingClients["orders"] finds the entry whose name is
 * "orders".
 */
using System.Configuration;

namespace DorveTec.ServiceBus.Client.Configuration
{
    public class MessagingClientCollection : ConfigurationElementCollection
    {
        public MessagingClientElement this[int index]
        {
            get
            {
                return (MessagingClientElement)BaseGet(index);
            }
        }

        /// <summary>
        /// Hides the base string indexer and casts the result, so callers get a typed element, or
        /// null when no entry has that key.
        /// </summary>
        public new MessagingClientElement this[string key]
        {
            get
            {
                return (MessagingClientElement)BaseGet(key);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new MessagingClientElement();
        }

        /// <summary>
        /// Keying on Name lets BaseGet(string) find an entry by its name.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((MessagingClientElement)element).Name;
        }
    }
}
