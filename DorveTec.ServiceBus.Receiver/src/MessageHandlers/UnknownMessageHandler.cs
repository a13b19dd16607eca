using System;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Receiver.Spec;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace DorveTec.ServiceBus.Receiver.MessageHandlers
{
    /// <summary>
    ///     The message handler of the last resort. That is any messages which have no other handlers then this one kicks in.
    /// </summary>
    /// <remarks>
    ///     This handler never handles any messages, on the contrary it throws an exception when it receives an message.
    /// </remarks>
    public class UnknownMessageHandler : IHandleMessage
    {
        /// <summary>
        /// Both entry points refuse the message with RetrySupported false, so an unsupported
        /// message is not retried.
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            throw new ApplicationException("The message is not supported") {RetrySupported = false};
        }

        public void Handle(object message)
        {
            throw new ApplicationException("The message is not supported") {RetrySupported = false};
        }

        public string InputMessageType
        {
            // Null because this handler is not bound to one message type; it is reached only as
            // the fallback.
            get { return null; }
        }

        public Type InputClrMessageType
        {
            get { return typeof (object); }
        }

        /// <summary>
        /// Claims both message styles so the receiver routes any message here and it is rejected in
        /// one place.
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            get { return true; }
        }

        public bool HandlesOneWayMessages
        {
            get { return true; }
        }

        public int Priority
        {
            get { return 1; }
        }

        public bool DeserializeRequestMessage
        {
            // No deserialization, as the body is never read before the rejection.
            get { return false; }
        }
    }
}
