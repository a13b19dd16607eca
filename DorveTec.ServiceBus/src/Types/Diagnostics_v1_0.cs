using System.Runtime.Serialization;

namespace DorveTec.ServiceBus.Types.Diagnostics_v1_0
{
    /// <summary>
    /// The diagnostics messages; each label is "<Namespace>#<class name>", the XsdMessageType of its handler.
    /// </summary>
    public static class DiagnosticsContract
    {
        /// <summary>
        /// Changing this string changes the wire namespace of every contract below and every label,
        /// so peers built against it stop matching.
        /// </summary>
        public const string Namespace = "http://dorvetec/servicebus/contracts/diagnostics/v1.0";
    }

    [DataContract(Name = "OneWaySuccessMessage", Namespace = DiagnosticsContract.Namespace)]
    public class OneWaySuccessMessage
    {
        /// <summary>
        /// Without a Name the member keeps its property name, MessageID; a body lacking that
        /// element deserializes with MessageID null.
        /// </summary>
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "OneWayFailAlwaysMessage", Namespace = DiagnosticsContract.Namespace)]
    public class OneWayFailAlwaysMessage
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "OneWayDeadLetterFirstAttemptMessage", Namespace = DiagnosticsContract.Namespace)]
    public class OneWayDeadLetterFirstAttemptMessage
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "OneWayRetryThenFailMessage", Namespace = DiagnosticsContract.Namespace)]
    public class OneWayRetryThenFailMessage
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "OneWayRetryThenSucceedMessage", Namespace = DiagnosticsContract.Namespace)]
    public class OneWayRetryThenSucceedMessage
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "TwoWaySuccessRequest", Namespace = DiagnosticsContract.Namespace)]
    public class TwoWaySuccessRequest
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "TwoWaySuccessResponse", Namespace = DiagnosticsContract.Namespace)]
    public class TwoWaySuccessResponse
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "TwoWayAlwaysFailRequest", Namespace = DiagnosticsContract.Namespace)]
    public class TwoWayAlwaysFailRequest
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "TwoWayFailThenPassRequest", Namespace = DiagnosticsContract.Namespace)]
    public class TwoWayFailThenPassRequest
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "TwoWayFailThenPassResponse", Namespace = DiagnosticsContract.Namespace)]
    public class TwoWayFailThenPassResponse
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    /// <summary>
    /// DataContractSerializer checks the root element name and namespace on reading, so a
    /// ScatterGatherSuccessRequest body read as ScatterGatherSuccessResponse throws, although both
    /// hold the same single MessageID.
    /// </summary>
    [DataContract(Name = "ScatterGatherSuccessRequest", Namespace = DiagnosticsContract.Namespace)]
    public class ScatterGatherSuccessRequest
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    [DataContract(Name = "ScatterGatherSuccessResponse", Namespace = DiagnosticsContract.Namespace)]
    public class ScatterGatherSuccessResponse
    {
        [DataMember]
        public string MessageID { get; set; }
    }
}
