using System;
using System.Configuration;

namespace DorveTec.ServiceBus.Client.Configuration
{
	/// <summary>
	/// Represents a collection of <see cref="Configuration.MessageTypeRoutingElement"/> elements.
	/// </summary>
	public class MessageTypeRoutingCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// Creates a new <see cref="MessageTypeRoutingElement"/> element.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			// The configuration system calls this for each entry it reads, then fills in the
			// attributes.
			return new MessageTypeRoutingElement();
		}

		/// <summary>
		/// Gets the key of the given element, which is its message type.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// The message type is the key, so it is what the string indexer matches and must
			// differ between entries.
			return ((MessageTypeRoutingElement) element).MessageType;
		}

		/// <summary>
		/// Gets a <see cref="MessageTypeRoutingElement"/> element from the collection, by index.
		/// </summary>
		/// <param name="index">Index of the element</param>
		/// <returns>The element.</returns>
		public MessageTypeRoutingElement this[int index]
		{
			get { return (MessageTypeRoutingElement) BaseGet(index); }
		}

		/// <summary>
		/// Gets a <see cref="MessageTypeRoutingElement"/> element from the collection, by Key.
		/// </summary>
		/// <param name="key">Message Type Key.</param>
		/// <returns>The element.</returns>
		public MessageTypeRoutingElement this[string key]
		{
			// Returns null when no entry has this message type, so callers must check the result.
			get { return (MessageTypeRoutingElement) BaseGet(key); }
		}
	}
}
