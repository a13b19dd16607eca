/*
 * Sends one request and gathers any number of replies from a shared, session-enabled response
 * queue. Each call opens a session whose id is a fresh GUID and passes that id as
 * ReplyToSessionId, so only replies addressed to this call are received. Replies are collected
 * until a receive comes back empty and either the timeout has passed or at least the requested
 * minimum has arrived; an error reply aborts the call with an exception. The session and queue
 * client are closed in every case.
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
    public class SessionScatterGatherMessagingClient<TRequest, TResponse> : MessagingClient
    {

        private readonly TimeSpan _timeout;
        /// <summary>
        /// Unlike the request/response client, the response queue is a fixed, shared queue;
        /// AcceptMessageSession requires it to be a session-enabled queue.
        /// </summary>
        private readonly string _responseQueuePath;


        public SessionScatterGatherMessagingClient(string clientName, int timeoutSeconds = 30)
            : base(clientName)
        {
            // The base constructor does not keep the configuration entry, so it is looked up again
            // to read responseQueue.
            var clientSettings = ServiceBusConfiguration.Current.MessagingClients[clientName];
            _responseQueuePath = clientSettings.ResponseQueue;

            // The base constructor has already created the sender by the time this check fails.
            if (string.IsNullOrEmpty(_responseQueuePath))
                throw new ConfigurationErrorsException("The response queue path has not been defined");

            _timeout = new TimeSpan(0, 0, 0, timeoutSeconds);
        }

        public SessionScatterGatherMessagingClient(string connectionString,
                                                string path,
                                                string responseQueue,
                                           SerializationFormat format = SerializationFormat.SoapMessageDataContract,
                                           int timeoutSeconds = 30)
            : base(connectionString, path, format)
        {
            Logger.Instance.Debug("Creating session request response sender");
            _timeout = new TimeSpan(0, 0, 0, timeoutSeconds);

            // This constructor takes the queue path as given and does not check it for null or
            // empty.
            _responseQueuePath = responseQueue;
        }



        /// <summary>
        /// A minimumResponses of zero ends the wait at the first empty one-second receive, even if
        /// no reply has arrived.
        /// </summary>
        public ScatterGatherResponses<TResponse> SendScatterGather(TRequest message, int minimumResponses, Dictionary<string, object> properties = null)
        {
            var responses = new ScatterGatherResponses<TResponse>();
            Logger.Instance.Debug("Starting send request response");
            var messageType = GetMessageType(message);
            // A new session id per call keeps replies meant for other calls on the shared queue
            // out of this call's session.
            var requestQueueSessionId = Guid.NewGuid().ToString();

            var ms = new MemoryStream();

            var contentType = Serializer.GetContentType(this.Format);
            Serializer.Serialize(ms, message, Format);

            QueueClient queueClient = null;
            MessageSession receiver = null;

            try
            {
                Logger.Instance.Debug("Creating queue client");
                queueClient = Factory.CreateQueueClient(_responseQueuePath, ReceiveMode.ReceiveAndDelete);

                Logger.Instance.Debug("Opening session reciever");
                // The session is accepted before the request is sent, and its SessionId (the GUID
                // above) goes out as ReplyToSessionId; a responder that copies it into SessionId,
                // as SendResponseMessage does, routes its reply into this session.
                receiver = queueClient.AcceptMessageSession(requestQueueSessionId);

                var serviceBusMessage =
                          new BrokeredMessage(ms)
                          {
                              ContentType = contentType,
                              Label = messageType,
                              ReplyToSessionId = receiver.SessionId,
                              ReplyTo = _responseQueuePath,
                              TimeToLive = _timeout
                          };

                // Custom properties are added after the standard fields, so a caller can attach
                // routing or filter data to the request.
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

                // The loop ends only by break (returning what has been gathered) or by an
                // exception.
                while (true)
                {
                    var responseMessage = receiver.Receive(new TimeSpan(0, 0, 0, 1));

                    // Both exit checks run only after an empty receive, so while replies keep
                    // arriving the loop continues even past the timeout.
                    if (responseMessage == null)
                    {
                        var duration = DateTime.Now - receiveStart;
                        if (duration.TotalMilliseconds > _timeout.TotalMilliseconds)
                        {
                            // Unlike the request/response client, a timeout does not throw; it
                            // returns the replies gathered so far, which may be none.
                            Logger.Instance.Info("The request timed out so returning what ever responses have returned");
                            break;
                        }

                        // With minimumResponses 2, once two replies have been added the next empty
                        // one-second receive ends the loop; with only one reply the loop keeps
                        // polling until the timeout.
                        if (responses.NoResponses >= minimumResponses)
                        {
                            Logger.Instance.Debug("There is nothing else on the queue and we will return what we have");
                            break;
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
                            var s = Convert.ToString(responseMessage.Properties["IsError"]);
                            // The same parsing as the request/response client: a bool or
                            // "True"/"False" text is accepted, and anything else throws
                            // FormatException.
                            isError = System.Boolean.Parse(s);
                        }

                        //If error then pump the properties out to exception
                        if (isError)
                        {
                            Logger.Instance.Debug("Response is error");
                            var sr = new StreamReader(responseMessage.GetBody<Stream>());
                            var exception = new DorveTec.ServiceBus.Exceptions.ApplicationException(sr.ReadToEnd());

                            if (responseMessage.Properties.ContainsKey("ErrorId"))
                                exception.ErrorId = (string)responseMessage.Properties["ErrorId"];

                            if (responseMessage.Properties.ContainsKey("ErrorSource"))
                                exception.ErrorSource = (string)responseMessage.Properties["ErrorSource"];

                            Logger.Instance.Error("Error recieved", exception);
                            // A single error reply ends the call, and the replies gathered before
                            // it are discarded.
                            throw exception;

                        }

                        //Turn this into a stream
                        var stream = responseMessage.GetBody<Stream>();
                        // Each reply's format comes from its own ContentType, so replies from
                        // different responders may be serialized differently.
                        var format = Serializer.GetSerializationFormat(responseContentType);

                        if (format == SerializationFormat.Undefined)
                            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Invalid serialization format");

                        var responseObject = Serializer.Deserialize(stream, typeof(TResponse), format);

                        // Adding the reply updates the NoResponses value that the minimumResponses
                        // check compares against.
                        responses.AddResponse((TResponse)responseObject);
                    }
                }
            }
            finally
            {
                // The session is closed before the queue client it came from; replies that arrive
                // after this point stay on the shared queue.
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


            // Reached only through a break, after the finally block has closed the session and the
            // client.
            return responses;
        }



    }
}
