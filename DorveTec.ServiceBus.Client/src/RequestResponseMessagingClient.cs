/*
 * Performs a synchronous request/response call over Service Bus. Each call creates its own
 * uniquely named reply queue, sends the serialized request with ReplyTo pointing at it, and polls
 * that queue once a second until a reply arrives or the timeout passes. An error reply becomes an
 * exception carrying the reply's error properties, and any other reply is deserialized as
 * TResponse in the format named by its ContentType. Whatever happens, the receiver is closed and
 * deletion of the temporary queue is started on a background task.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client
{
    public class RequestResponseMessagingClient<TRequest, TResponse> : MessagingClient
    {
        /// <summary>
        /// Serves both as the request's TimeToLive and as the limit on how long the call waits for
        /// a reply.
        /// </summary>
        private readonly TimeSpan _timeout;

        public RequestResponseMessagingClient(string connectionString,
                                               string path,
                                               SerializationFormat format = SerializationFormat.SoapMessageDataContract,
                                               int timeoutSeconds = 30)
            : base(connectionString, path, format)
        {
            // timeoutSeconds is taken as whole seconds, so the default gives a 30-second
            // TimeToLive and wait limit.
            _timeout = new TimeSpan(0, 0, 0, timeoutSeconds);
        }


        public TResponse SendRequestResponse(TRequest message)
        {
            var messageType = GetMessageType(message);
            // Sent as ReplyToSessionId; the reply receiver below does not use sessions, so this
            // value does not filter what is read.
            var serviceBusSessionId = Guid.NewGuid().ToString();
            var ms = new MemoryStream();

            var contentType = Serializer.GetContentType(Format);
            Serializer.Serialize(ms, message, Format);

            // A fresh GUID per call means the reply queue belongs to this call only, so no other
            // caller's reply can be read from it.
            var responseQueuePath = Guid.NewGuid().ToString();
            // The same namespace manager creates the queue here and deletes it in the finally
            // block.
            var namespaceManager = NamespaceManager.CreateFromConnectionString(ConnectionString);
            MessageReceiver receiver = null;

            try
            {
                Logger.Instance.Debug(string.Format("Creating response queue: {0}", responseQueuePath));
                // The queue is created before the request is sent, so it exists before anything
                // can reply to it.
                namespaceManager.CreateQueue(responseQueuePath);


                var serviceBusMessage =
                           new BrokeredMessage(ms)
                           {
                               ContentType = contentType,
                               Label = messageType,
                               ReplyToSessionId = serviceBusSessionId,
                               ReplyTo = responseQueuePath,
                               TimeToLive = _timeout
                           };

                // Timing starts just before the send, so the timeout covers sending as well as
                // waiting.
                var receiveStart = DateTime.Now;
                Logger.Instance.Debug(string.Format("Sending message to entity: {0}", Path));
                Sender.Send(serviceBusMessage);
                Logger.Instance.Debug("Waiting for response");

                // The receiver is created after the send; this is safe because the queue
                // already exists and holds any early reply.
                receiver = Factory.CreateMessageReceiver(responseQueuePath, ReceiveMode.ReceiveAndDelete);

                // The loop ends only by returning a reply or by throwing.
                while (true)
                {
                    // One-second receives let the loop check the timeout between polls.
                    var responseMessage = receiver.Receive(new TimeSpan(0, 0, 0, 1));

                    if (responseMessage == null)
                    {
                        var duration = DateTime.Now - receiveStart;
                        // With the default 30 seconds, each empty receive waits about one second,
                        // so after roughly 30 empty polls the elapsed time passes 30000 ms and the
                        // call throws ClientTimeoutException.
                        if (duration.TotalMilliseconds > _timeout.TotalMilliseconds)
                        {
                            Logger.Instance.Warn("The request timed out");
                            throw new ClientTimeoutException("The call has timed out");
                        }
                    }
                    else
                    {
                        var duration = DateTime.Now - receiveStart;

                        var responseMessageType = responseMessage.Label;

                        Logger.Instance.Info(string.Format("Response received: Duration={0}ms, ID={1}, MessageType={2}",
                                                           duration.TotalMilliseconds, responseMessage.MessageId, responseMessageType));

                        var responseContentType = responseMessage.ContentType;

                        //Check if the message is specified as being an error message
                        var isError = false;
                        if (responseMessage.Properties.ContainsKey("IsError"))
                        {
                            // The value goes through a string so that either a bool or the text
                            // "True"/"False" is accepted; any other text makes Boolean.Parse throw
                            // FormatException.
                            var s = Convert.ToString(responseMessage.Properties["IsError"]);
                            isError = System.Boolean.Parse(s);
                        }

                        //If error then pump the properties out to exception
                        if (isError)
                        {
                            // The whole body is read as text and becomes the exception message.
                            var sr = new StreamReader(responseMessage.GetBody<Stream>());
                            var exception = new DorveTec.ServiceBus.Exceptions.ApplicationException(sr.ReadToEnd());

                            if (responseMessage.Properties.ContainsKey("ErrorId"))
                                exception.ErrorId = (string)responseMessage.Properties["ErrorId"];

                            if (responseMessage.Properties.ContainsKey("ErrorSource"))
                                exception.ErrorSource = (string)responseMessage.Properties["ErrorSource"];

                            throw exception;

                        }

                        //Turn this into a stream
                        var stream = responseMessage.GetBody<Stream>();
                        // The format comes from the reply's ContentType rather than from this
                        // client's Format, so the responder may use a different serializer; an
                        // unknown content type maps to Undefined and is rejected.
                        var format = Serializer.GetSerializationFormat(responseContentType);

                        if (format == SerializationFormat.Undefined)
                            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Invalid serialization format");

                        var responseObject = Serializer.Deserialize(stream, typeof(TResponse), format);

                        return (TResponse)responseObject;

                    }


                }

            }
            finally
            {
                // Runs on success, timeout and error alike; the receiver is null only if the
                // failure came before it was created.
                if (receiver != null)
                {
                    receiver.Close();
                }
                //Delete the response queue
                Task.Factory.StartNew(() => CleanResponseQueue(namespaceManager, responseQueuePath));
            }
        }

        /// <summary>
        /// Runs on a background task, so any failure here is only logged and never reaches the
        /// caller of SendRequestResponse.
        /// </summary>
        private static void CleanResponseQueue(NamespaceManager namespaceManager, string queueName)
        {
            try
            {
                // Checking first avoids an error when the queue is already gone or was never
                // created.
                if (namespaceManager.QueueExists(queueName))
                {
                    namespaceManager.DeleteQueue(queueName);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(string.Format("Error cleaning RPC response queue: {0}", queueName), exc);
            }
        }

    }
}
