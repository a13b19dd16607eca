/*
 * Maps body formats to content types and back, and writes or reads a message body in the chosen
 * format. A sender takes the message's ContentType from GetContentType and calls Serialize into a
 * stream. A receiver turns the ContentType back with GetSerializationFormat and calls Deserialize
 * with the expected type. Serialize leaves the stream at its end and Deserialize reads from the
 * current position, so the caller must rewind in between. Strings skip the data contract
 * serializers on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace DorveTec.ServiceBus.Serialization
{
    /// <summary>
    /// Writes and reads message bodies; the ContentType of a message names the format. A string is
    /// written as plain text in every format, because error replies are read back with a StreamReader.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Undefined has no entry, so GetContentType throws for it; GetSerializationFormat searches
        /// the values, so each content type must stay unique.
        /// </summary>
        private static readonly Dictionary<SerializationFormat, string> ContentTypes = new Dictionary<SerializationFormat, string>
        {
            { SerializationFormat.SoapMessageDataContract, "application/soap+xml" },
            { SerializationFormat.Json, "application/json" },
            { SerializationFormat.Binary, "application/octet-stream" },
            { SerializationFormat.UnicodeText, "text/plain" }
        };

        public static string GetContentType(SerializationFormat format)
        {
            string contentType;
            if (!ContentTypes.TryGetValue(format, out contentType))
            {
                throw new ApplicationException("Invalid serialization format");
            }
            return contentType;
        }

        public static SerializationFormat GetSerializationFormat(string contentType)
        {
            foreach (var pair in ContentTypes)
            {
                // This is an exact, case-sensitive match: "application/json; charset=utf-8" or a
                // null content type gives Undefined.
                if (pair.Value == contentType)
                {
                    return pair.Key;
                }
            }
            return SerializationFormat.Undefined;
        }

        /// <summary>
        /// The stream is left at the end of what was written.
        /// </summary>
        public static void Serialize(Stream stream, object message, SerializationFormat format)
        {
            // Under UnicodeText a non-string goes through Convert.ToString, so 42 becomes the two
            // bytes of "42"; a null message writes no bytes, since Convert.ToString gives an empty
            // string.
            if (message is string || format == SerializationFormat.UnicodeText)
            {
                var text = Encoding.UTF8.GetBytes(Convert.ToString(message));
                stream.Write(text, 0, text.Length);
                return;
            }

            switch (format)
            {
                case SerializationFormat.SoapMessageDataContract:
                    new DataContractSerializer(message.GetType()).WriteObject(stream, message);
                    break;
                case SerializationFormat.Json:
                    new DataContractJsonSerializer(message.GetType()).WriteObject(stream, message);
                    break;
                case SerializationFormat.Binary:
                    // ownsStream is false: disposing the writer flushes the binary XML into the
                    // stream but leaves the stream open for the caller.
                    using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, false))
                    {
                        new DataContractSerializer(message.GetType()).WriteObject(writer, message);
                    }
                    break;
                default:
                    throw new ApplicationException("Invalid serialization format");
            }
        }

        /// <summary>
        /// Reads from the stream's current position.
        /// </summary>
        public static object Deserialize(Stream stream, Type type, SerializationFormat format)
        {
            // This mirrors the string case in Serialize: "boom" written under Json is the four
            // bytes of boom, read back here as text rather than parsed as a JSON string.
            if (type == typeof(string) || format == SerializationFormat.UnicodeText)
            {
                // StreamReader defaults to UTF-8, the encoding Serialize writes, and reads to the
                // end of the stream.
                return new StreamReader(stream).ReadToEnd();
            }

            switch (format)
            {
                case SerializationFormat.SoapMessageDataContract:
                    return new DataContractSerializer(type).ReadObject(stream);
                case SerializationFormat.Json:
                    return new DataContractJsonSerializer(type).ReadObject(stream);
                case SerializationFormat.Binary:
                    // Max quotas lift the binary reader's size and depth limits, so large bodies
                    // are not rejected.
                    using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                    {
                        return new DataContractSerializer(type).ReadObject(reader);
                    }
                default:
                    throw new ApplicationException("Invalid serialization format");
            }
        }
    }
}
