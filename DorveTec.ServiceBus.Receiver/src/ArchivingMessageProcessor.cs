/*
 * Pulls messages one at a time from a Service Bus entity in peek-lock mode and passes each to the
 * default message handler. The message is completed when the handler succeeds. When it fails, the
 * message is abandoned for redelivery or dead-lettered, depending on the exception's retry flag
 * and the delivery count. The constructor gets the messaging factory and records the instance id
 * in the processor context. Start then loops until Enabled is false. Each pass creates its own
 * receiver and closes it again, so no receiver outlives a single message.
 */
using System;
using System.Threading;
using Microsoft.ServiceBus.Messaging;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Receiver.Configuration;
using DorveTec.ServiceBus.Receiver.MessageHandlers;
using DorveTec.ServiceBus.Receiver.Spec;
using DorveTec.ServiceBus.Serialization;

namespace DorveTec.ServiceBus.Receiver
{
    /// <summary>
    /// Message Processor for Archiving Data.
    /// <remarks>
    /// Note that this is still under construction.
    /// </remarks>
    /// </summary>
    public class ArchivingMessageProcessor : IMessageProcessor
    {
        private readonly string _connectionString;
        private readonly int _instance;

        /// <summary>
        /// Obtained from MessagingFactoryManager by connection string and used only to create a
        /// fresh receiver on every pass of the loop.
        /// </summary>
        private MessagingFactory _factory;
        private readonly string _path;
        private readonly string _name;
        /// <summary>
        /// Kept alongside the other settings, but the constructor applies the prefetch count
        /// directly to the factory.
        /// </summary>
        private readonly int _prefetchCount;

        public bool Enabled { get; set; }

        public int Instance { get { return _instance; } }

        public string ConnectionString { get { return _connectionString; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="ArchivingMessageProcessor"/> class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="messageEntityPath">The message entity path.</param>
        /// <param name="prefetchCount"></param>
        public ArchivingMessageProcessor(string name, string connectionString, int instance, string messageEntityPath,
            int prefetchCount = 0)
        {
            _name = name;
            _path = messageEntityPath;
            _instance = instance;
            _connectionString = connectionString;
            Enabled = true;

            _factory = MessagingFactoryManager.GetMessagingFactory(connectionString);
            // Set on the factory rather than on a receiver, so it acts as the default for every
            // receiver this processor creates.
            _factory.PrefetchCount = prefetchCount;
            // The message and its wrapper are added to this same context later, in Start, for each
            // message received.
            MessageProcessorContext.Current.ReceiverInstanceId = instance;
        }

        /// <summary>
        /// do all the work in this method
        /// </summary>
        public  void Start()
        {
            // Enabled is checked only between messages, so clearing it takes effect after the
            // current Receive returns.
            while (Enabled)
            {
                try
                {
                    // In peek-lock mode the message stays locked until Complete, Abandon or
                    // DeadLetter is called with its lock token.
                    var receiver = _factory.CreateMessageReceiver(_path, ReceiveMode.PeekLock );
                    BrokeredMessage message = null;
                    string messageType = string.Empty, format = string.Empty;
                    var messageResponseTo = string.Empty;

                    try
                    {
                        Logger.Instance.Debug(string.Format("Name: {1}, Instance:{0} waiting to receive message",_instance,_name));
                        message = receiver.Receive();
                        if (message == null)
                        {
                            // This continue still runs the finally block, so the receiver is
                            // closed before the next pass opens a new one.
                            continue;
                        }

                        var newBrokeredMessage = new MyBrokeredMessage(message);
                        messageType = newBrokeredMessage.MessageType;
                        format = newBrokeredMessage.MessageFormat;
                        var expectsResponse = newBrokeredMessage.ExpectsResponse;
                        var replyTo = message.ReplyTo;

                        var seriaLiazationFormat = Serializer.GetSerializationFormat(format);
                        var compressed = newBrokeredMessage.IsCompressed;

                        MessageProcessorContext.Current.Message = message;
                        MessageProcessorContext.Current.MessageWrapper = newBrokeredMessage;

                        Logger.Instance.Info(string.Format("Message Recieved - ID: {1}, Queue: {3}, Label:{0}, Delivery Count={2}", messageType, message.MessageId, message.DeliveryCount, _path));

                        // A message without a type is rejected here, before any handler is looked
                        // up.
                        Ensure.IsNotNullOrEmpty(messageType, "The message type is invalid");

                        // The handler is chosen without regard to the message type, so every
                        // message goes to the default handler.
                        var messageHandler = MessageHandlerFactory.GetDefaultHandler(); // always main working messages
                        Ensure.IsNotNull(messageHandler, "There is no handler for this message");

                        if (!messageHandler.HandlesOneWayMessages)
                        {
                            // RetrySupported is false, so the catch below dead-letters the message
                            // at once instead of abandoning it.
                            throw new ApplicationException("The message handler does not support one way messaging") { RetrySupported = false };
                        }

                        Logger.Instance.Info(string.Format("Message ID: {0} - Executing Request Response Handler {1}", message.MessageId, messageHandler.GetType().FullName));

                        // check if we need to decompress the message
                        if (compressed)
                        {
                            // Decompression happens before Handle is called.
                            newBrokeredMessage.DecompressMessage();
                        }
                 
                        messageHandler.Handle(message);
                        // Complete is reached only if Handle returns without throwing, so a failed
                        // message is never removed here.
                        receiver.Complete(message.LockToken);
                    }
                    catch (ApplicationException applicationException)
                    {
                        var errorId = Guid.NewGuid().ToString();

                        Ensure.IsNotNull(message, "The message should not be null");

                        Logger.Instance.Error(string.Format("Message ID: {0}, Error ID: {1} - Application Exception", message.MessageId, errorId), applicationException);
                        // Only exceptions marked as retryable go through the delivery-count check,
                        // and all others are dead-lettered.
                        if (applicationException.RetrySupported)
                        {
                            // can be retried
                            var maxRetries = ServiceBusConfiguration.Current.DefaultMaxRetries;
                            // This is a strict comparison. With a maximum of 3, deliveries 1 to 3
                            // are abandoned and retried, and the fourth delivery is dead-lettered.
                            if (message.DeliveryCount > maxRetries)
                            {
                                Logger.Instance.Warn(string.Format("Message ID: {0} - retries exhausted sending to dead letter queue", message.MessageId));
                                receiver.DeadLetter(message.LockToken, "Error - Retries Exhausted", applicationException.ToString());
                            }
                            else
                            {
                                Logger.Instance.Warn(string.Format("Message ID: {0} - Abandoning message so can retry", message.MessageId));
                                receiver.Abandon(message.LockToken);
                            }

                        }
                        else
                        {
                            Logger.Instance.Warn(string.Format("Message ID: {0} - retries not supported for this error so deadlettering message", message.MessageId));
                            receiver.DeadLetter(message.LockToken, "Error - retries not supported for this error so deadlettering message", applicationException.ToString());
                        }
                    }
                    catch (Exception exception)
                    {
                        // With no message there is no lock token to release, so the error is only
                        // logged. Otherwise the message is abandoned, which makes it available
                        // again with a higher DeliveryCount.
                        if (message == null || string.IsNullOrEmpty(message.MessageId))
                        { 
                            Logger.Instance.Error("Unhandled error", exception);
                        }
                        else
                        {
                            Logger.Instance.Error(string.Format("Message ID: {0} - Application Exception", message.MessageId), exception);
                            receiver.Abandon(message.LockToken);
                        }
                    }
                    finally
                    {
                        // This runs on success, on every caught error and on the continue, so each
                        // pass releases its receiver.
                        if (receiver != null)
                            receiver.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Connection failure
                    Logger.Instance.Error("Error connecting to service bus", ex);
                    // The setting is in seconds. For example, a value of 30 gives TimeSpan(0, 0,
                    // 30), a 30-second pause before the loop tries to connect again.
                    Thread.Sleep(new TimeSpan(0, 0, ReceiverAppSettings.GetConnectionFailedRetryDelay()));
                }
            }
        }
    }
}
