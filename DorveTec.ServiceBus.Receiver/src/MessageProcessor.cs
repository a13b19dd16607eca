/*
 * Receives messages from one entity path in peek-lock mode, sends each one by its label to a
 * handler, and settles its lock based on the outcome. The constructor gets a messaging factory for
 * the connection string, sets its prefetch count and stores the instance id in the thread-static
 * context. Start then blocks in a loop until Enabled is false, and closes the receiver afterwards.
 * Each message's ContentType selects the serialization format, and a non-empty ReplyTo makes it a
 * request-response message whose result is sent back. Failures are answered with an error reply,
 * or the message is abandoned or dead-lettered, depending on the exception type and the delivery
 * count.
 */
using System;
using System.Diagnostics;
using System.IO;
using DorveTec.ServiceBus.Client;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Receiver.MessageHandlers;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace DorveTec.ServiceBus.Receiver
{
    /// <summary>
    /// Message processor polls a brokered message queue and delivers messages to the correct message handlers
    /// </summary>
    public class MessageProcessor
    {
        private readonly string _connectionString;
        
        private readonly int _instance;
        private readonly MessagingFactory _factory;
        private readonly string _path;
        /// <summary>
        /// Start reads this only at the top of each loop pass, so clearing it takes effect once the
        /// pending Receive returns and the current message has been settled.
        /// </summary>
        private bool _enabled;
        private readonly string _name;

        /// <summary>
        /// Stop or start new messages from being processed 
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Instance in the pool i.e. 1..n, e.g. 1..5 when MaxInstances = 5 in config
        /// </summary>
        public int Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The connection string
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// create an instance of the messages processor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connectionString"></param>
        /// <param name="instance"></param>
        /// <param name="messageEntityPath"></param>
        /// <param name="prefetchCount"></param>
        public MessageProcessor(string name, string connectionString, int instance, string messageEntityPath, int prefetchCount = 0)
        {
            _name = name;
            _path = messageEntityPath;
            _instance = instance;
            _connectionString = connectionString;
            Enabled = true;        
            _factory = MessagingFactoryManager.GetMessagingFactory(connectionString);     
            // The prefetch count is set before Start creates the receiver from this factory; the
            // default of 0 asks for no prefetching.
            _factory.PrefetchCount = prefetchCount;          
            // The context is thread-static, so the instance id is only visible to handlers if
            // Start runs on the same thread that built this object.
            MessageProcessorContext.Current.ReceiverInstanceId = instance;
        }

        /// <summary>
        /// Start polling the queue and processing messages
        /// </summary>
        public void Start()
        {
            // Under PeekLock a received message stays on the entity, locked, until Complete,
            // Abandon or DeadLetter is called. An unsettled lock expires, and the message is then
            // delivered again with a higher DeliveryCount.
            var receiver = _factory.CreateMessageReceiver(_path, Microsoft.ServiceBus.Messaging.ReceiveMode.PeekLock);

            while (Enabled)
            {
                // These are declared inside the loop but outside the try, so the catch blocks can
                // read them; resetting them on each pass keeps one message's reply target from
                // carrying over to the next.
                BrokeredMessage message = null;
                bool isResponseMessage = false;
                string label = string.Empty;
                string replyTo = string.Empty;

                // The settle and reply calls in the catch blocks can throw too; the outer catch
                // keeps the loop receiving after them.
                try
                {
                    try
                    {                    
                        Logger.Instance.Debug(string.Format("Name: {1}, Instance:{0} waiting to receive message", _instance, _name));
                        // Receive waits for a message and returns null if none arrives in its wait
                        // time; continue then rechecks Enabled without touching the context.
                        message = receiver.Receive();

                        if (message == null)
                            continue;

                        label = message.Label;
                        var format = message.ContentType;
                        // The presence of ReplyTo alone decides between request-response and
                        // one-way handling, both here and in the catch blocks.
                        isResponseMessage = !string.IsNullOrEmpty(message.ReplyTo);
                        replyTo = message.ReplyTo;

                        // These values are published for handlers running on this thread, and they
                        // stay set until the next message overwrites them.
                        MessageProcessorContext.Current.MessageId = message.MessageId;
                        MessageProcessorContext.Current.Message = message;
                        MessageProcessorContext.Current.DeliveryCount = message.DeliveryCount;


                        Logger.Instance.Info(string.Format("Message Recieved - ID: {1}, Queue: {3}, Label:{0}, Delivery Count={2}",
                            label, message.MessageId, message.DeliveryCount, _path ));

                        Ensure.IsNotNullOrEmpty(label, "The message type is invalid");

                        // The label is the key for looking up the handler, so an empty label or a
                        // label with no registered handler fails before any body is read.
                        var messageHandler = MessageHandlerFactory.GetMessageHandler(label);

                        Ensure.IsNotNull(messageHandler, "There is no handler for this message");

                        // This format is also used to serialize a successful response, so the
                        // reply matches the request's ContentType.
                        var serializationFormat = Serializer.GetSerializationFormat(format);

                        Stream messageStream = message.GetBody<Stream>();
                        object request;

                        // Handlers that opt out of deserialization get the raw body stream, and
                        // UnicodeText is accepted only on that path.
                        if (messageHandler.DeserializeRequestMessage)
                        {
                            if (serializationFormat == SerializationFormat.UnicodeText)
                                throw new ApplicationException("Invalid serialization format");

                            request = Serializer.Deserialize(messageStream, messageHandler.InputClrMessageType, serializationFormat);
                        }
                        else
                        {
                            request = messageStream;
                        }            

                        if (isResponseMessage)
                        {
                            if (!messageHandler.HandlesRequestResponseMessages)
                            {
                                // RetrySupported is false, so a one-way message is not affected by
                                // this branch, and a request-response message gets an error reply
                                // and is completed.
                                throw new ApplicationException("The message handler does not support request response messaging")
                                {
                                    RetrySupported = false
                                };
                            }

                            Logger.Instance.Info(string.Format("Message ID: {0} - Executing Request Response Handler {1}", message.MessageId, messageHandler.GetType().FullName));
                            var result = messageHandler.HandleRequestResponse(request);

                            Logger.Instance.Info(string.Format("Message ID: {0} - Returning response", message.MessageId));
                            var responseClient = new MessagingClient(this.ConnectionString, replyTo, serializationFormat);
                            // The error path calls this method with true, "Server" and an error
                            // id, so false and the empty strings are the success values;
                            // ReplyToSessionId routes the reply to the caller's session.
                            responseClient.SendResponseMessage(result, message.ReplyToSessionId, false, "", "");
                        }
                        else
                        {
                            if (!messageHandler.HandlesOneWayMessages)
                            {
                                throw new ApplicationException("The message handler does not support one way messaging")
                                {
                                    RetrySupported = false
                                };
                            }

                            Logger.Instance.Info(string.Format("Message ID: {0} - Executing Request Response Handler {1}", message.MessageId, messageHandler.GetType().FullName));
                            messageHandler.Handle(request);
                        }

                        // This is reached only after the handler has run and any reply has been
                        // sent. If Complete throws a non-ApplicationException, the general catch
                        // below abandons the message, so it is delivered again even though the
                        // handler has already run.
                        receiver.Complete(message.LockToken);
                    }
                    catch (ApplicationException ex)
                    {
                        // The same id appears in the error log and in the error reply, so the
                        // caller's error can be matched to this log entry.
                        var errorId = Guid.NewGuid().ToString();

                        Ensure.IsNotNull(message, "The message should not be null");
                        Logger.Instance.Error(string.Format("Message ID: {0}, Error ID: {1} - Application Exception", message.MessageId, errorId ), ex);

                        if (isResponseMessage)
                        {
                            Logger.Instance.Warn(string.Format("Message ID: {0} - Returning error response", message.MessageId));
                            // Error replies always use Binary, whatever the request's format,
                            // because the body is the exception message string.
                            var responseClient = new MessagingClient(this.ConnectionString, replyTo, SerializationFormat.Binary);
                            responseClient.SendResponseMessage(ex.Message, message.ReplyToSessionId, true, "Server", errorId);
                            // Completing after the error reply means a failed request-response
                            // message is never retried.
                            receiver.Complete(message.LockToken);
                        }
                        else
                        {
                            if (ex.RetrySupported)
                            {
                                var maxRetries = Configuration.ServiceBusConfiguration.Current.DefaultMaxRetries;

                                // DeliveryCount is 1 on the first delivery. With DefaultMaxRetries
                                // of 3, deliveries 1 to 3 are abandoned and delivery 4 is
                                // dead-lettered, so a handler runs at most maxRetries + 1 times.
                                if (message.DeliveryCount > maxRetries)
                                {
                                    Logger.Instance.Warn(string.Format("Message ID: {0} - retries exhausted sending to dead letter queue", message.MessageId));
                                    receiver.DeadLetter(message.LockToken, "Error - Retries Exhausted", ex.ToString());
                                }
                                else
                                {
                                    Logger.Instance.Warn(string.Format("Message ID: {0} - Abandoning message so can retry", message.MessageId));
                                    // Abandon releases the lock at once, so the message can be
                                    // delivered again right away with its DeliveryCount raised by
                                    // one.
                                    receiver.Abandon(message.LockToken);
                                }

                            }
                            else
                            {
                                Logger.Instance.Warn(string.Format("Message ID: {0} - retries not supported for this error so deadlettering message", message.MessageId));
                                receiver.DeadLetter(message.LockToken, "Error - retries not supported for this error so deadlettering message", ex.ToString());
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are abandoned without a DeliveryCount check, so
                        // DefaultMaxRetries does not limit them. With no message or no message id,
                        // nothing is settled and only the error is logged.
                        if (message == null || string.IsNullOrEmpty(message.MessageId))
                        {
                            Logger.Instance.Error("Unhandled error",ex);
                        }
                        else
                        {
                            Logger.Instance.Error(string.Format("Message ID: {0} - Application Exception", message.MessageId), ex);
                            receiver.Abandon(message.LockToken);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("Unhandled error", ex);
                }
            }
            // This is reached only when the loop ends because Enabled is false.
            receiver.Close();
        }
    }
}
