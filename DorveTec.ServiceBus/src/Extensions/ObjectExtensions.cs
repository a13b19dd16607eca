/*
 * Derives a message-type string from an object's DataContract attribute, and serializes objects
 * into a new memory stream.
 */
using System;
using System.Runtime.Serialization;
using DorveTec.ServiceBus.Serialization;
using System.IO;

namespace DorveTec.ServiceBus.Extensions
{
    public static class ObjectExtensions
    {
        public static string GetMessageType(this object message)
        {
            // Inherited attributes count, so a subclass of a contract type gets its base's
            // contract.
            object[] attrs = message.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);

            if (attrs == null || attrs.Length == 0)
            {
                throw new ApplicationException("No message type attributes specified");
            }

            DataContractAttribute attr = attrs[0] as DataContractAttribute;
            if (attr == null)
            {
                throw new ApplicationException("The data contract attribute is not specified");
            }

            // For Namespace "urn:orders" and Name "Order" this gives "urn:orders#Order".
            return string.Format("{0}#{1}", attr.Namespace, attr.Name);
        }

        public static Stream Serialize(this object message, SerializationFormat format)
        {
            MemoryStream messageStream = new MemoryStream();
            Serializer.Serialize(messageStream, message, format);
            // The stream is returned without rewinding, at whatever position Serializer.Serialize
            // left it.
            return messageStream;
        }
    }
}
