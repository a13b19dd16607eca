/*
 * Body formats of Serializer; unknown content types map to Undefined.
 */
namespace DorveTec.ServiceBus.Serialization
{
    public enum SerializationFormat
    {
        SoapMessageDataContract,
        Json,
        Binary,
        UnicodeText,
        Undefined
    }
}
