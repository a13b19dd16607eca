/*
 * Performs a blocking request/response call. The request goes to the configured entity, and the
 * reply is awaited on a session of the configured response queue keyed by a fresh GUID. The typed
 * and stream overloads build a MyBrokeredMessage, the MyBrokeredMessage overload handles
 * compression, and the BrokeredMessage overload does the send, the wait and the cleanup. Error
 * replies are turned into exceptions and thrown to the caller, and a missing reply within Timeout
 * raises ClientTimeoutException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Extensions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client.MEP
{
    public class RpcClient : BaseMessagingClient
    {
        public RpcClient(string clientName):base(clientName)
        {
        }

        /// <summary>
        /// Each call gets its own GUID session id, so concurrent calls sharing one response queue
        /// receive only the replies addressed to their own session.
        /// </summary>
        public BrokeredMessage SendRequestResponse(BrokeredMessage message)
        {
            Logger.Instance.Debug("Starting send request response");

            var lookupId = Guid.NewGuid().ToString();

            QueueClient responseQueueClient = null;
            MessageSession responseMessageSession = null;

            try
            {
                Logger.Instance.Debug("Creating queue client");
                // ReceiveAndDelete removes a reply from the queue as soon as it is received, so no
                // completion step follows.
                responseQueueClient = Factory.CreateQueueClient(Config.ResponseQueue, ReceiveMode.ReceiveAndDelete);

                Logger.Instance.Debug("Opening session reciever");
                // The session is accepted before the request is sent. ReplyToSessionId and ReplyTo
                // tell the responder which queue and session to answer on, which matches what
                // ResponseMessageClient sets on its replies.
                responseMessageSession = responseQueueClient.AcceptMessageSession(lookupId);

                message.ReplyToSessionId = lookupId;
                message.ReplyTo = Config.ResponseQueue;

                // startTime is taken before sending, so Timeout covers the send as well as the
                // wait, and the logged duration is the full round trip.
                var startTime = DateTime.Now;
                Logger.Instance.Debug(string.Format("Sending message to entity: {0}", Path));
                Sender.Send(message);

                Logger.Instance.Debug("Waiting for response");
                BrokeredMessage response;
                // Each Receive waits up to a second, so the loop stops about a second at most
                // after Timeout has passed.
                do
                {
                    response = responseMessageSession.Receive(new TimeSpan(0, 0, 0, 1));
                    if (response != null)
                        break;
                } while (((DateTime.Now - startTime).TotalMilliseconds <= Timeout.TotalMilliseconds));
                
                // A null response here means the loop ran out of time without receiving any reply.
                if (response == null)
                {
                    Logger.Instance.Warn("The request timed out");
                    throw new ClientTimeoutException("The call has timed out");
                }

                var duration = DateTime.Now - startTime;
                Logger.Instance.Info(string.Format("Response received: Duration={0}ms, ID={1}, MessageType={2}", duration.TotalMilliseconds, response.MessageId, response.Label));

                return response;
            }
            finally
            {
                // All three resources are closed whatever the outcome, including Sender, so
                // another call needs a new RpcClient; SimpleServiceBusClient builds one per call.
                if (Sender != null)
                {
                    Logger.Instance.Debug("Closing Sender");
                    Sender.Close();
                }
                if (responseMessageSession != null)
                {
                    Logger.Instance.Debug("Closing session");
                    responseMessageSession.Close();
                }
                if (responseQueueClient != null)
                {
                    Logger.Instance.Debug("Closing queue client");
                    responseQueueClient.Close();
                }
            }
        }

        /// <summary>
        /// Compresses only when the client entry sets CompressBody. It decompresses any reply that
        /// reports itself compressed, whatever this side's setting.
        /// </summary>
        public MyBrokeredMessage SendRequestResponse(MyBrokeredMessage message)
        {
            if (Config.CompressBody)
            {
                message.CompressMessage();
            }
            var sendMessage = SendRequestResponse(message.BaseMessage);
            var response = new MyBrokeredMessage(sendMessage);

            if (response.IsCompressed)
            {
                response.DecompressMessage();
            }
            return response;
        }

        public TResponse SendRequestResponse<TRequest, TResponse>(TRequest message)
        {
            Logger.Instance.Debug("Starting send request response");

            var requestStream = message.Serialize(Config.SerializationFormat);
            Logger.LogMessageBody(requestStream);
            var requestMessage = new BrokeredMessage(requestStream, false);
            var myRequestMessage = new MyBrokeredMessage(requestMessage);
            myRequestMessage.MessageFormat = Serializer.GetContentType(Config.SerializationFormat);
            myRequestMessage.MessageType = message.GetMessageType();
            // TimeToLive equals Timeout, so a request nobody picks up expires about when the
            // caller stops waiting, for example after one minute by default.
            myRequestMessage.BaseMessage.TimeToLive = Timeout;
            AddRoutingKey(myRequestMessage.MessageType);

            myRequestMessage.AddCustomProperties(Properties);

            var waitForResponse = SendRequestResponse(myRequestMessage);

            
            // An error reply becomes an exception built from the reply, which is logged and
            // thrown. Only non-error replies are deserialized to TResponse.
            if (waitForResponse.IsErrorMessage)
            {
                Logger.Instance.Debug("Response is error");
                var err = waitForResponse.GetMessageAsException();
                Logger.Instance.Error("Error recieved", err);
                throw err;
            }

            return waitForResponse.GetBody<TResponse>();
        }

        public Stream SendRequestResponse(Stream message, string messageType)
        {
            Logger.Instance.Debug("Starting send request response");

            Logger.LogMessageBody(message);
            var requestMessage = new BrokeredMessage(message, false);
            var myRequestMessage = new MyBrokeredMessage(requestMessage);
            myRequestMessage.MessageFormat = Serializer.GetContentType(Config.SerializationFormat);
            myRequestMessage.MessageType = messageType;
            myRequestMessage.BaseMessage.TimeToLive = Timeout;
            AddRoutingKey(myRequestMessage.MessageType);

            myRequestMessage.AddCustomProperties(Properties);

            var waitForResponse = SendRequestResponse(myRequestMessage);
            if (waitForResponse.IsErrorMessage)
            {
                Logger.Instance.Debug("Response is error");
                var err = waitForResponse.GetMessageAsException();
                Logger.Instance.Error("Error recieved", err);
                throw err;
            }

            // Reads the body through BaseMessage as a raw stream, without deserializing it.
            return waitForResponse.BaseMessage.GetBody<Stream>();
         
        }
    }
}
