/*
 * Sends one request and waits for a single reply on a private session of a shared response queue.
 * The timeout and response queue path are fixed at construction and read on each call. Each call
 * serializes the request, opens a session under a new GUID on the response queue, and sends the
 * request through Sender with ReplyTo and ReplyToSessionId pointing back at that session. It then
 * polls the session in one-second receives until a reply or the timeout. An error-flagged reply
 * becomes an exception; any other reply is deserialized by its own content type, and the session
 * and queue client are closed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using DorveTec.ServiceBus.Client.Configuration;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client
{
    /// <summary>
    /// Single-reply call over a shared response queue, with the reply routed to a private session.
    /// </summary>
    public class SessionRequestResponseMessagingClient<TRequest, TResponse> : MessagingClient
    {

        private readonly TimeSpan _timeout;
        private readonly string _responseQueuePath;

        public SessionRequestResponseMessagingClient(string clientName, int timeoutSeconds = 30)
            : base(clientName)
        {
            // The same name the base constructor received selects this client's entry, so the
            // response queue comes from that one element.
            var clientSettings = ServiceBusConfiguration.Current.MessagingClients[clientName];
            _responseQueuePath = clientSettings.ResponseQueue;

            // An empty path fails here at construction rather than on the first call.
            if (string.IsNullOrEmpty(_responseQueuePath))
                throw new ConfigurationErrorsException("The response queue path has not been defined");

            // The value is whole seconds only, so 90 gives 1 minute 30 seconds; the same span
            // later becomes the request's TimeToLive.
            _timeout = new TimeSpan(0, 0, 0, timeoutSeconds);
        }

        public SessionRequestResponseMessagingClient(string connectionString,
                                                string path,
                                                string responseQueue,
                                           SerializationFormat format = SerializationFormat.SoapMessageDataContract,
                                           int timeoutSeconds = 30)
            : base(connectionString, path, format)
        {

            Logger.Instance.Debug("Creating session request response sender");
            _timeout = new TimeSpan(0, 0, 0, timeoutSeconds);
            // This constructor does not check responseQueue for empty as the configuration-based
            // one does.
            _responseQueuePath = responseQueue;
        }


        /// <summary>
        /// Returns the first reply in the session; throws ClientTimeoutException after the timeout,
        /// or the service's error as an ApplicationException.
        /// </summary>
        public TResponse SendRequestResponse(TRequest message, Dictionary<string, object> properties = null)
        {
            Logger.Instance.Debug("Starting send request response");
            var messageType = GetMessageType(message);
            // A fresh session id per call keeps the replies of concurrent callers apart on the
            // shared response queue.
            var requestQueueSessionId = Guid.NewGuid().ToString();

            var ms = new MemoryStream();

            var contentType = Serializer.GetContentType(this.Format);
            Serializer.Serialize(ms, message, Format);

            QueueClient queueClient = null;
            MessageSession receiver = null;

            try
            {
                Logger.Instance.Debug("Creating queue client");
                // ReceiveAndDelete removes each reply as it is received, so no completion step
                // follows the Receive below.
                queueClient = Factory.CreateQueueClient(_responseQueuePath, ReceiveMode.ReceiveAndDelete);

                Logger.Instance.Debug("Opening session reciever");
                // Accepting the session before the send guarantees the reply has a listener.
                receiver = queueClient.AcceptMessageSession(requestQueueSessionId);

                // ReplyToSessionId tells the responder which session to answer into, and
                // TimeToLive equal to the timeout lets an unanswered request expire around when
                // this caller gives up.
                var serviceBusMessage =
                          new BrokeredMessage(ms)
                          {
                              ContentType = contentType,
                              Label = messageType,
                              ReplyToSessionId = receiver.SessionId,
                              ReplyTo = _responseQueuePath,
                              TimeToLive = _timeout
                          };

                // Caller properties are copied onto the outgoing message as-is; none are added
                // when null.
                if (properties != null)
                {
                    foreach (var property in properties)
                    {
                        serviceBusMessage.Properties.Add(new KeyValuePair<string, object>(property.Key, property.Value));
                    }
                }

                var receiveStart = DateTime.Now;
                Logger.Instance.Debug(string.Format("Sending message to entity: {0}", Path));
                Sender.Send(serviceBusMessage);
                Logger.Instance.Debug("Waiting for response");

                // The loop exits only by returning a reply or by throwing, on timeout or on an
                // error reply.
                while (true)
                {
                    // One-second receives let the loop check the timeout between polls, so the
                    // real wait exceeds the timeout by about a second at most.
                    var responseMessage = receiver.Receive(new TimeSpan(0, 0, 0, 1));

                    if (responseMessage == null)
                    {
                        // With a 30 second timeout, an empty poll ending 30.4 seconds after the
                        // send gives 30400 ms, which is over 30000 ms and throws.
                        var duration = DateTime.Now - receiveStart;
                        // Elapsed time is measured from before the send, so the timeout covers the
                        // send, the service and the return trip.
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
                        // A reply without an IsError property is treated as a normal response.
                        if (responseMessage.Properties.ContainsKey("IsError"))
                        {
                            var s = Convert.ToString(responseMessage.Properties["IsError"]);
                            // Boolean.Parse accepts "True" or "False" in any case and throws on
                            // any other text, so a malformed flag fails the call.
                            isError = System.Boolean.Parse(s);
                        }

                        //If error then pump the properties out to exception
                        if (isError)
                        {
                            Logger.Instance.Debug("Response is error");
                            // An error reply's body is read as text and becomes the exception
                            // message.
                            var sr = new StreamReader(responseMessage.GetBody<Stream>());
                            var exception = new DorveTec.ServiceBus.Exceptions.ApplicationException(sr.ReadToEnd());

                            // ErrorId and ErrorSource are copied when present; a non-string value
                            // makes the cast throw.
                            if (responseMessage.Properties.ContainsKey("ErrorId"))
                                exception.ErrorId = (string)responseMessage.Properties["ErrorId"];

                            if (responseMessage.Properties.ContainsKey("ErrorSource"))
                                exception.ErrorSource = (string)responseMessage.Properties["ErrorSource"];

                            Logger.Instance.Error("Error recieved", exception);
                            throw exception;

                        }

                        //Turn this into a stream
                        var stream = responseMessage.GetBody<Stream>();
                        // The format comes from the reply's ContentType, not this client's Format,
                        // so the reply may use a different serializer than the request.
                        var format = Serializer.GetSerializationFormat(responseContentType);

                        // Undefined means the content type was not recognised, so the body is not
                        // deserialized.
                        if (format == SerializationFormat.Undefined)
                            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Invalid serialization format");

                        var responseObject = Serializer.Deserialize(stream, typeof(TResponse), format);

                        // The first successfully deserialized reply ends the call; any later reply
                        // to the same session is left unread.
                        return (TResponse)responseObject;

                    }


                }

            }
            finally
            {
                // This block runs on return, on timeout and on error, releasing the session before
                // closing its queue client.
                if (receiver != null)
                {
                    Logger.Instance.Debug("Closing session");
                    receiver.Close();
                }
                if (queueClient != null)
                {
                    Logger.Instance.Debug("Closing queue client");
                    queueClient.Close();
                }

            }
        }
    }
}
