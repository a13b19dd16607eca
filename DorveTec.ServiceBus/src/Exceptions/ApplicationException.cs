namespace DorveTec.ServiceBus.Exceptions
{
    /// <summary>
    /// An error with the ids that travel on an error reply. RetrySupported is true unless the code
    /// that throws knows a retry cannot help.
    /// </summary>
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message)
        {
            RetrySupported = true;
        }

        public string ErrorId { get; set; }

        public string ErrorSource { get; set; }

        public string ErrorCode { get; set; }

        public bool RetrySupported { get; set; }
    }
}
