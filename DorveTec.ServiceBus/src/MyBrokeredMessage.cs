/*
 * Wraps a BrokeredMessage and exposes its routing and error metadata as typed properties, stored
 * in the message's Label, ContentType, ReplyTo and Properties dictionary. Message bodies are read
 * as streams and turned into objects by Serializer, using the format named in ContentType.
 * Compression goes through the reflection-based extension methods. The "Compressed" property
 * records the current state so a receiver knows to decompress before calling GetBody.
 */
using System;
using System.Collections.Generic;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using System.IO;
using DorveTec.ServiceBus.Serialization;
using DorveTec.ServiceBus.Compression;
using DorveTec.ServiceBus.Extensions;
using DorveTec.ServiceBus.Exceptions;

namespace DorveTec.ServiceBus
{
    public class MyBrokeredMessage
    {
        public BrokeredMessage BaseMessage { get; set; }

        public MyBrokeredMessage(BrokeredMessage baseMessage)
        {
            BaseMessage = baseMessage;
        }

        /// <summary>
        /// The getter reads only Label, while the setter writes both Label and a "MessageType"
        /// entry in Properties.
        /// </summary>
        public string MessageType
        {
            get
            {
                return BaseMessage.Label;
            }
            set
            {
                BaseMessage.Label = value;
                UpdateProperty("MessageType", value);                
            }
        }

        public bool ExpectsResponse
        {
            get
            {
                // A reply is expected whenever ReplyTo holds a non-empty address.
                return !string.IsNullOrEmpty(BaseMessage.ReplyTo);
            }
        }

        public string MessageFormat
        {
            get
            {
                return BaseMessage.ContentType;
            }
            set
            {
                BaseMessage.ContentType = value;                
            }
        }
   
        /// <summary>
        /// Returns false when Properties is null or has no "Compressed" key. A stored value that is
        /// not a bool makes the cast throw.
        /// </summary>
        public bool IsCompressed
        {
            get
            {
                if (BaseMessage.Properties == null)
                {
                    return false;
                }

                if (!BaseMessage.Properties.ContainsKey("Compressed"))
                {
                    return false;
                }

                bool result = (bool)BaseMessage.Properties["Compressed"];
                return result;
            }
            set
            {
                UpdateProperty("Compressed", value);
            }
        }

        /// <summary>
        /// Copies each entry into Properties, overwriting existing keys. A null dictionary is
        /// ignored.
        /// </summary>
        public void AddCustomProperties(Dictionary<string, object> properties)
        {
            if (properties != null)
            {
                foreach (var prop in properties)
                {
                    if (BaseMessage.Properties.ContainsKey(prop.Key))
                    {
                        BaseMessage.Properties[prop.Key] = prop.Value;
                    }
                    else
                    {
                        BaseMessage.Properties.Add(prop);
                    }
                }
            }
        }

        /// <summary>
        /// Adds or replaces the entry, so setting the same name twice keeps only the last value
        /// instead of throwing on a duplicate key.
        /// </summary>
        public void UpdateProperty(string propertyName, object propertyValue)
        {
            if (BaseMessage.Properties.ContainsKey(propertyName))
            {
                BaseMessage.Properties[propertyName] = propertyValue;
            }
            else
            {
                BaseMessage.Properties.Add(propertyName, propertyValue);
            }            
        }
        
        public T GetBody<T>()
        {
            Stream inputStream = BaseMessage.GetBody<Stream>();
            // The format is looked up from ContentType, so MessageFormat must match what the
            // sender used to serialize.
            SerializationFormat format = Serializer.GetSerializationFormat(this.MessageFormat);
            return (T)Serializer.Deserialize(inputStream, typeof(T), format);
        }

        /// <summary>
        /// Size is logged before and after, so the debug log shows the saving. The flag is set only
        /// after Compress returns, so a failed compression leaves IsCompressed unchanged.
        /// </summary>
        public void CompressMessage()
        {
            Logger.Instance.Debug(string.Format("Message size before compression: {0}", this.BaseMessage.Size));
            BaseMessage.Compress();
            Logger.Instance.Debug(string.Format("Message size after compression: {0}", this.BaseMessage.Size));

            this.IsCompressed = true;
        }

        public void DecompressMessage()
        {
            Logger.Instance.Debug(string.Format("Message size before decompression: {0}", this.BaseMessage.Size));
            BaseMessage.Decompress();
            Logger.Instance.Debug(string.Format("Message size after decompression: {0}", this.BaseMessage.Size));
            // Clearing the flag keeps IsCompressed in line with the now-uncompressed body.
            this.IsCompressed = false;
        }

        public string ErrorId
        {
            get
            {
                // A missing entry yields an empty string rather than null.
                if (this.BaseMessage.Properties.ContainsKey("ErrorId"))
                {
                    return (string)this.BaseMessage.Properties["ErrorId"];
                }
                return string.Empty;
            }
            set
            {
                // The indexer adds the key when absent and replaces it otherwise.
                this.BaseMessage.Properties["ErrorId"] = value;
            }
        }

        public string ErrorCode
        {
            get
            {
                if (this.BaseMessage.Properties.ContainsKey("ErrorCode"))
                {
                    return (string)this.BaseMessage.Properties["ErrorCode"];
                }
                return string.Empty;
            }
            set
            {
                this.BaseMessage.Properties["ErrorCode"] = value;
            }
        }

        public string ErrorSource
        {
            get
            {
                if (this.BaseMessage.Properties.ContainsKey("ErrorSource"))
                {
                    return (string)this.BaseMessage.Properties["ErrorSource"];
                }
                return string.Empty;
            }
            set
            {
                this.BaseMessage.Properties["ErrorSource"] = value;
            }
        }

        public bool IsErrorMessage
        {
            get
            {
                if (this.BaseMessage.Properties.ContainsKey("IsError"))
                {
                    // Convert.ToString accepts either a stored bool or a string such as "True".
                    // Anything bool.Parse rejects throws FormatException.
                    string isErr = Convert.ToString(this.BaseMessage.Properties["IsError"]);
                    return bool.Parse(isErr);
                }
                return false;
            }
        }

        public DorveTec.ServiceBus.Exceptions.ApplicationException GetMessageAsException()
        {
            // The body is read as text and becomes the exception message, with the error
            // properties copied onto the exception.
            StreamReader sr = new StreamReader(BaseMessage.GetBody<Stream>());
            return new DorveTec.ServiceBus.Exceptions.ApplicationException(sr.ReadToEnd())
            {
                ErrorId = this.ErrorId,
                ErrorSource = this.ErrorSource,
                ErrorCode = this.ErrorCode
            };
        }
    }
}
