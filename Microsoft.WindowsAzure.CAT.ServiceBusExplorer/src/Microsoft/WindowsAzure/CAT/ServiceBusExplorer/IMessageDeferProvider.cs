namespace Microsoft.WindowsAzure.CAT.ServiceBusExplorer {
    /// <summary>
    /// IMessageDeferProvider
    /// </summary>
    public interface IMessageDeferProvider {
        /// <summary>
        /// Count
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Enqueue
        /// </summary>
        /// <param name="sequenceNumber"></param>
        void Enqueue(long sequenceNumber);
        /// <summary>
        /// Dequeue
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        bool Dequeue(out long sequenceNumber);
    }
}
