/*
 * Guards that throw the library's ApplicationException with the caller's message, so
 * RetrySupported stays true: IsNotNull rejects null, and IsNotNullOrEmpty also rejects "".
 */
namespace DorveTec.ServiceBus.Exceptions
{
    public static class Ensure
    {
        public static void IsNotNull(object value, string message)
        {
            if (value == null)
            {
                throw new ApplicationException(message);
            }
        }

        public static void IsNotNullOrEmpty(string value, string message)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ApplicationException(message);
            }
        }
    }
}
