/*
 * Sends a message without waiting for a reply, to the entity of a named client configuration.
 * Typed and stream inputs are wrapped into a MyBrokeredMessage with format, type, routing key and
 * Properties set. That message is compressed if configured, then passed down to the raw
 * BrokeredMessage overload.
 */
using System;
using System.IO;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Extensions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client.MEP
{
    public class OneWayClient : BaseMessagingClient
    {
        public DateTime? ScheduledEnqueueTime { get; set; }

        public OneWayClient(string clientName) : base(clientName)
        {
        }

        /// <summary>
        /// The finally block closes Sender even when Send throws, so this instance's sender is
        /// closed afterwards. SimpleServiceBusClient creates a new OneWayClient for each call.
        /// </summary>
        public void Send(BrokeredMessage message)
        {
            Logger.Instance.Debug("Starting send request response");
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
        public void Send(MyBrokeredMessage message)
        {
            if(Config.CompressBody)
            {
                message.CompressMessage();
            }
            Send(message.BaseMessage);
        }
        /// <summary>
        /// ScheduledEnqueueTime is copied into ScheduledEnqueueTimeUtc unchanged, so it should hold
        /// a UTC time. AddRoutingKey runs before AddCustomProperties so that the routing key is
        /// among the copied properties.
        /// </summary>
        public void Send<TRequest>(TRequest message)
        {
            Logger.Instance.Debug("Starting send request");

            var requestStream = message.Serialize(Config.SerializationFormat);
            Logger.LogMessageBody(requestStream);
            // Passing false means the message does not take ownership of the serialized stream.
            var requestMessage = new BrokeredMessage(requestStream, false);

                
            if (ScheduledEnqueueTime != null)
            {
                requestMessage.ScheduledEnqueueTimeUtc = ScheduledEnqueueTime.Value;
            }

            var myRequestMessage = new MyBrokeredMessage(requestMessage);
            myRequestMessage.MessageFormat = Serializer.GetContentType(Config.SerializationFormat);

            myRequestMessage.MessageType = message.GetMessageType();
            AddRoutingKey(myRequestMessage.MessageType);

            myRequestMessage.AddCustomProperties(Properties);

            Send(myRequestMessage);
        }


        /// <summary>
        /// Takes an already serialized body. ScheduledEnqueueTime is not applied on this path.
        /// </summary>
        public void Send(Stream message, string messageType)
        {
            Logger.Instance.Debug("Starting send request");

            Logger.LogMessageBody(message);
            var requestMessage = new BrokeredMessage(message, false);

            var myRequestMessage = new MyBrokeredMessage(requestMessage);
            myRequestMessage.MessageFormat = Serializer.GetContentType(Config.SerializationFormat);
            myRequestMessage.MessageType = messageType;
            AddRoutingKey(messageType);

            myRequestMessage.AddCustomProperties(Properties);

            Send(myRequestMessage);
        }
    }
}
