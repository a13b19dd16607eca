namespace DorveTec.ServiceBus.Receiver.Spec
{
    /// <summary>
    /// MEF export metadata; MessageHandlerFactory matches MessageType against the incoming type by
    /// exact, case-sensitive string comparison.
    /// </summary>
    public interface IMessageHandlerMetaData
    {
        /// <summary>
        ///     The type of the message which the message handler handles
        /// </summary>
        string MessageType { get; }
    }
}
