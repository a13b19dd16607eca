using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Receiver
{
    /// <summary>
    /// Provides context about the processing of messages
    /// </summary>
    public class MessageProcessorContext
    {
        /// <summary>
        /// Each thread gets its own context. The field has no initializer because that would run
        /// only for the first thread, so the getter creates it instead.
        /// </summary>
        [System.ThreadStatic]
        private static MessageProcessorContext _current;

        /// <summary>
        /// The current context for this thread of control
        /// </summary>
        public static MessageProcessorContext Current
        {
            get
            {
                // Values stay on the thread until overwritten, so fields from the previous message
                // remain until the next one sets them.
                if (_current == null)
                    _current = new MessageProcessorContext();

                return _current;
            }
        }

        /// <summary>
        /// The message processor instance id
        /// </summary>
        public int ReceiverInstanceId { get; set; }

        /// <summary>
        /// The message id
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// number of times fetched
        /// </summary>
        public int DeliveryCount { get; set; }

        /// <summary>
        /// the broker message
        /// </summary>
        public BrokeredMessage Message { get; set; }
    }
}
