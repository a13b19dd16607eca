/*
 * Sends replies back to a requester. Each reply goes to the given response path with both
 * SessionId and ReplyToSessionId set to the requester's session id, so a receiver that accepted
 * that session, as RpcClient does, gets it. The object, stream and error overloads build a
 * MyBrokeredMessage and pass it on to the raw BrokeredMessage overload. Instances use the
 * connection-string constructor, so compression is controlled by CompressBody rather than by
 * configuration.
 */
using System.IO;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Extensions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client.MEP
{
    public class ResponseMessageClient : BaseMessagingClient
    {
        public bool CompressBody { get; set; }

        public string ReplyToSessionId { get; set; }

        public ResponseMessageClient(string connectionString, string responsePath, string replyToSessionId, SerializationFormat format = SerializationFormat.Json) : base(connectionString, responsePath, format)
        {
            ReplyToSessionId = replyToSessionId;
        }

        /// <summary>
        /// The sender is closed afterwards, even when sending fails, so a further reply needs a new
        /// instance.
        /// </summary>
        public void SendResponse(BrokeredMessage message)
        {
            Logger.Instance.Debug("Starting send response message");
            try
            {
                Sender.Send(message);
            }
            finally
            {
                if (Sender != null)
                {
                    Logger.Instance.Debug("Closing Sender");
                    Sender.Close();
                }
            }
        }

        /// <summary>
        /// CompressBody defaults to false, so replies go out uncompressed unless the caller sets
        /// it.
        /// </summary>
        public void SendResponse(MyBrokeredMessage message)
        {
            if (CompressBody)
            {
                message.CompressMessage();
            }
            SendResponse(message.BaseMessage);
        }

        /// <summary>
        /// Serializes with the format given to the constructor (Json by default) and takes the
        /// message type from the object itself. Unlike OneWayClient, it adds no routing key.
        /// </summary>
        public void SendResponse(object message)
        {
            Logger.Instance.Debug("Starting send request");

            var responseStream = message.Serialize(Format);
            Logger.LogMessageBody(responseStream);
            var responseMessage = new BrokeredMessage(responseStream, false);
            var myResponseMessage = new MyBrokeredMessage(responseMessage);
            myResponseMessage.MessageFormat = Serializer.GetContentType(Format);

            myResponseMessage.MessageType = message.GetMessageType();
            myResponseMessage.BaseMessage.ReplyToSessionId = ReplyToSessionId;
            myResponseMessage.BaseMessage.SessionId = ReplyToSessionId;
            myResponseMessage.AddCustomProperties(Properties);

            SendResponse(myResponseMessage);
        }

        public void SendResponse(MemoryStream message, string responseMessageType)
        {
            Logger.Instance.Debug("Starting send request");

            Logger.LogMessageBody(message);
            var responseMessage = new BrokeredMessage(message, false);

            var myResponseMessage = new MyBrokeredMessage(responseMessage);
            myResponseMessage.MessageFormat = Serializer.GetContentType(Format);
            myResponseMessage.MessageType = responseMessageType;
            myResponseMessage.BaseMessage.ReplyToSessionId = ReplyToSessionId;
            myResponseMessage.BaseMessage.SessionId = ReplyToSessionId;
            myResponseMessage.AddCustomProperties(Properties);
            SendResponse(myResponseMessage);
        }

        /// <summary>
        /// The body is the serialized error text with MessageType "string", and the error details
        /// travel as the IsError, ErrorSource, ErrorId and ErrorCode properties. Dictionary.Add
        /// throws ArgumentException if any of these keys is already in Properties, so Properties
        /// must not already hold them when this is called.
        /// </summary>
        public void SendErrorResponse(string message, string errorId, string errorCode, string errorSource)
        {
            Logger.Instance.Debug("Starting send error response");

            var responseStream = new MemoryStream();
            Serializer.Serialize(responseStream, message, Format);
            Logger.LogMessageBody(responseStream);
            var responseMessage = new BrokeredMessage(responseStream, false);

            var myResponseMessage = new MyBrokeredMessage(responseMessage);
            myResponseMessage.MessageFormat = Serializer.GetContentType(Format);
            myResponseMessage.MessageType = "string";
            myResponseMessage.BaseMessage.ReplyToSessionId = ReplyToSessionId;
            myResponseMessage.BaseMessage.SessionId = ReplyToSessionId;
            Properties.Add("IsError", true);
            Properties.Add("ErrorSource", errorSource);
            Properties.Add("ErrorId", errorId);
            Properties.Add("ErrorCode", errorCode);

            myResponseMessage.AddCustomProperties(Properties);
            SendResponse(myResponseMessage);
        }

        
    }
}
