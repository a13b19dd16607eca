namespace DorveTec.ServiceBus.Exceptions
{
    /// <summary>
    /// No reply came within the client's timeout.
    /// </summary>
    public class ClientTimeoutException : ApplicationException
    {
        public ClientTimeoutException(string message) : base(message)
        {
        }
    }
}
