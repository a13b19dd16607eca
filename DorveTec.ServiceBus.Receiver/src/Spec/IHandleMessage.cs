using System;

namespace DorveTec.ServiceBus.Receiver.Spec
{
    /// <summary>
    ///     The interface which identifies an object as a Service Bus message handler
    /// </summary>
    /// <remarks>
    ///     This object will typically be discovered by a known DI container. The container will inspect
    ///     all implementations of the interface, and also meta data has been specified against a message handler class
    /// </remarks>
    public interface IHandleMessage
    {
        /// <summary>
        ///     Handles a request response message and responds back with a result
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        object HandleRequestResponse(Object message);


        /// <summary>
        ///     Handles a one way message
        /// </summary>
        /// <param name="message"></param>
        void Handle(Object message);


        /// <summary>
        /// The message type name this handler reports handling; may be null for a fallback handler.
        /// </summary>
        string InputMessageType { get; }
        /// <summary>
        /// The CLR type a message body is read as when DeserializeRequestMessage is true.
        /// </summary>
        Type InputClrMessageType { get; }
        /// <summary>
        /// The two flags tell the receiver which of the two handle methods the handler supports.
        /// </summary>
        bool HandlesRequestResponseMessages { get; }

        bool HandlesOneWayMessages { get; }

        /// <summary>
        ///     Gets the priority of the messages handled.
        /// </summary>
        int Priority { get; }

        //Whether the request message should automatically be deserialized
        bool DeserializeRequestMessage { get; }
    }
}
