// Stand-in for Azure Service Bus (a server that can't be had here): factory, sender, receivers and
// sessions over LocalBroker.
using System;

namespace Microsoft.ServiceBus.Messaging
{
    public enum ReceiveMode
    {
        PeekLock,
        ReceiveAndDelete
    }

    public class MessagingFactory
    {
        private readonly LocalBroker _broker;

        private MessagingFactory(LocalBroker broker)
        {
            _broker = broker;
        }

        /// <summary>
        /// The prefetch count is only stored here and no receiver reads it, unlike Service Bus,
        /// where a factory's prefetch count makes the receivers it creates fetch messages ahead.
        /// </summary>
        public int PrefetchCount { get; set; }

        public static MessagingFactory CreateFromConnectionString(string connectionString)
        {
            return new MessagingFactory(new LocalBroker(connectionString));
        }

        public MessageSender CreateMessageSender(string path)
        {
            return new MessageSender(_broker, path);
        }

        public MessageReceiver CreateMessageReceiver(string path, ReceiveMode receiveMode)
        {
            return new MessageReceiver(_broker, path, receiveMode, null);
        }

        public QueueClient CreateQueueClient(string path, ReceiveMode receiveMode)
        {
            return new QueueClient(_broker, path, receiveMode);
        }
    }

    public class MessageSender
    {
        private readonly LocalBroker _broker;
        private readonly string _path;

        internal MessageSender(LocalBroker broker, string path)
        {
            _broker = broker;
            _path = path;
        }

        public void Send(BrokeredMessage message)
        {
            _broker.Send(_path, message);
        }

        /// <summary>
        /// Closing does nothing in this stub, so the sender still works afterwards; in Service Bus,
        /// Close shuts the sender and later sends fail.
        /// </summary>
        public void Close()
        {
        }
    }

    public class MessageReceiver
    {
        private static readonly TimeSpan DefaultWaitTime = TimeSpan.FromSeconds(1);
        private readonly LocalBroker _broker;
        private readonly string _path;
        private readonly ReceiveMode _mode;
        private readonly string _sessionId;

        internal MessageReceiver(LocalBroker broker, string path, ReceiveMode mode, string sessionId)
        {
            _broker = broker;
            _path = path;
            _mode = mode;
            _sessionId = sessionId;
        }

        /// <summary>
        /// Returns null when nothing came within a short default wait.
        /// </summary>
        public BrokeredMessage Receive()
        {
            return Receive(DefaultWaitTime);
        }

        public BrokeredMessage Receive(TimeSpan serverWaitTime)
        {
            return _broker.Receive(_path, _mode, _sessionId, serverWaitTime);
        }

        public void Complete(Guid lockToken)
        {
            _broker.Complete(_path, lockToken);
        }

        public void Abandon(Guid lockToken)
        {
            _broker.Abandon(_path, lockToken);
        }

        public void DeadLetter(Guid lockToken, string deadLetterReason, string deadLetterErrorDescription)
        {
            _broker.DeadLetter(_path, lockToken, deadLetterReason, deadLetterErrorDescription);
        }

        /// <summary>
        /// Also empty, unlike Service Bus, where Close ends the receiver or session and releases
        /// what it holds.
        /// </summary>
        public void Close()
        {
        }
    }

    public class MessageSession : MessageReceiver
    {
        internal MessageSession(LocalBroker broker, string path, ReceiveMode mode, string sessionId)
            : base(broker, path, mode, sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; private set; }
    }

    public class QueueClient
    {
        private readonly LocalBroker _broker;
        private readonly string _path;
        private readonly ReceiveMode _mode;

        internal QueueClient(LocalBroker broker, string path, ReceiveMode mode)
        {
            _broker = broker;
            _path = path;
            _mode = mode;
        }

        public MessageSession AcceptMessageSession(string sessionId)
        {
            return new MessageSession(_broker, _path, _mode, sessionId);
        }

        public void Close()
        {
        }
    }
}
