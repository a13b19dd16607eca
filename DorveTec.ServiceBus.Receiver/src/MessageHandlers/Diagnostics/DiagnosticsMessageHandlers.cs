using System;
using System.Linq;
using DorveTec.ServiceBus.Receiver.Spec;
using System.ComponentModel.Composition;
using DorveTec.ServiceBus.Types.Diagnostics_v1_0;
using DorveTec.ServiceBus.Exceptions;

namespace DorveTec.ServiceBus.Receiver.MessageHandlers.Diagnostics
{
    /// <summary>
    /// Message Handler Plugin - TwoWayAlwaysFailRequest_v1_0_Handler - simple example plugin of handling a two way request response diagnostic message
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", TwoWayAlwaysFailRequest_v1_0_Handler.XsdMessageType)]
    public class TwoWayAlwaysFailRequest_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#TwoWayAlwaysFailRequest";

        /// <summary>
        /// Handle Request Response
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // A wrong payload type and a null payload both give null here.
            var request = message as TwoWayAlwaysFailRequest;

            // Logs either way, then always throws below, so this handler never returns a response.
            if (request == null)
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
            else
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Recieved diagnostics message: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));

            // RetrySupported false asks the receiver not to retry, so the message fails on its
            // first delivery.
            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("This message will always return an error for diagnostics") { RetrySupported = false };
        }

        /// <summary>
        /// Handle One Way - not supported for this message handler
        /// </summary>
        public void Handle(object message)
        {
            // Two-way only; HandlesOneWayMessages returns false, so this should not be reached
            // through normal dispatch.
            throw new NotSupportedException("this handler does not support one way messaging");
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must equal the ExportMetadata MessageType value, since both come from the same
            // constant.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // The payload is deserialized to this type before it is handed to
            // HandleRequestResponse.
            get { return typeof(TwoWayAlwaysFailRequest); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // Two-way only.
            get { return true; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in Handle.
            get { return false; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Every diagnostic handler shown uses the same priority.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // True, so the handler receives a typed object and not the raw payload.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - TwoWayFailThenPassRequest_v1_0_Handler - simple example plugin of handling a two way request response diagnostic message
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", TwoWayFailThenPassRequest_v1_0_Handler.XsdMessageType)]
    public class TwoWayFailThenPassRequest_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#TwoWayFailThenPassRequest";

        /// <summary>
        /// Handle Request Response
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // A null result means either a null payload or a payload of another type.
            var request = message as TwoWayFailThenPassRequest;

            // Logging comes first so that even a rejected null payload leaves a trace.
            if (request == null)
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
            else
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Recieved diagnostics message: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));

            // A null payload can never succeed, so it is rejected without retry.
            if (request == null)
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };

            //Fail with a retry while the delivery count is <= 2 - from the 3rd attempt on we'll complete successfully.                
            if (MessageProcessorContext.Current.DeliveryCount > 2)
            {
                // DeliveryCount 3 or more passes, for example deliveries 1 and 2 fail and delivery
                // 3 succeeds.
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Returning a success message as retries > 2: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));
                // Echoes the request MessageID so the caller can correlate the response with its
                // request.
                return new TwoWayFailThenPassResponse { MessageID = request.MessageID }; //success - return correlating request message id back                
            }
            else
            {
                // Reached for DeliveryCount values up to and including 2, although the log text
                // says less than 2.
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Throwing error as retries < 2: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));
                // RetrySupported true asks for redelivery, which raises DeliveryCount toward the
                // success branch.
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Throwing error as retries < 2") { RetrySupported = true };
            }

        }

        /// <summary>
        /// Handle One Way - not supported for this message handler
        /// </summary>
        public void Handle(object message)
        {
            // Two-way only.
            throw new NotSupportedException("this handler does not support one way messaging");
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(TwoWayFailThenPassRequest); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // Two-way only.
            get { return true; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in Handle.
            get { return false; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed request.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - ScatterGatherSuccessRequest_v1_0_Handler - simple example plugin of handling a two way request response diagnostic message
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", ScatterGatherSuccessRequest_v1_0_Handler.XsdMessageType)]
    public class ScatterGatherSuccessRequest_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#ScatterGatherSuccessRequest";

        /// <summary>
        /// Handle Request Response
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // Null means either a null payload or a payload of another type.
            var request = message as ScatterGatherSuccessRequest;

            // The payload is logged before the null check below.
            if (request == null)
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
            else
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Recieved diagnostics message: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));

            // A null payload is rejected without retry.
            if (request == null)
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };

            // Always succeeds for a valid request and echoes the MessageID for correlation.
            return new ScatterGatherSuccessResponse { MessageID = request.MessageID };
        }

        /// <summary>
        /// Handle One Way - not supported for this message handler
        /// </summary>
        public void Handle(object message)
        {
            // Two-way only.
            throw new NotSupportedException("this handler does not support one way messages");
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(ScatterGatherSuccessRequest); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // Two-way only.
            get { return true; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in Handle.
            get { return false; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed request.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - TwoWaySuccessRequest_v1_0_Handler - simple example plugin of handling a two way request response diagnostic message
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", TwoWaySuccessRequest_v1_0_Handler.XsdMessageType)]
    public class TwoWaySuccessRequest_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#TwoWaySuccessRequest";

        /// <summary>
        /// Handle Request Response
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // Null means either a null payload or a payload of another type.
            var request = message as TwoWaySuccessRequest;

            // The payload is logged before the null check below.
            if (request == null)
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
            else
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Recieved diagnostics message: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));

            // A null payload is rejected without retry.
            if (request == null)
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };

            // Always succeeds for a valid request and echoes the MessageID for correlation.
            return new TwoWaySuccessResponse { MessageID = request.MessageID };
        }

        /// <summary>
        /// Handle One Way - not supported for this message handler
        /// </summary>
        public void Handle(object message)
        {
            // Two-way only.
            throw new NotSupportedException("this handler does not support one way messaging");
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(TwoWaySuccessRequest); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // Two-way only.
            get { return true; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in Handle.
            get { return false; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed request.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - OneWayDeadLetterFirstAttemptMessage_v1_0_Handler - This will generate an unhandled error and dead letter immediately with no retry if no retry logic is specified.
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", OneWayDeadLetterFirstAttemptMessage_v1_0_Handler.XsdMessageType)]
    public class OneWayDeadLetterFirstAttemptMessage_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#OneWayDeadLetterFirstAttemptMessage";

        /// <summary>
        /// Handle Request Response - Not supported in this message handler
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // One-way only; HandlesRequestResponseMessages returns false.
            throw new NotSupportedException("this handler does not support request response");
        }

        /// <summary>
        /// Handle One Way - This will generate an unhandled error and dead letter immediately with no retry if no retry logic is specified.
        /// </summary>
        public void Handle(object message)
        {
            // Null means either a null payload or a payload of another type.
            var diagnosticsMessage = message as OneWayDeadLetterFirstAttemptMessage;

            // A null payload is rejected without retry before any context lookup.
            if (diagnosticsMessage == null)
            {
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };
            }

            // Every valid message is rejected on its first delivery.
            Logger.Instance.Info(string.Format("Message Id:{0}, Type={2} Recieved diagnostics message: {1}.  This message will reject and then be dead lettered on 1st attempt to process", MessageProcessorContext.Current.MessageId, diagnosticsMessage.MessageID, this.GetType().FullName));
            // RetrySupported false means no redelivery is asked for, whatever the DeliveryCount.
            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Diagnostic message rejected no retry allowed") { RetrySupported = false };
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(OneWayDeadLetterFirstAttemptMessage); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // One-way only.
            get { return false; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in HandleRequestResponse.
            get { return true; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed message.
            get { return true; }
        }
    }


    /// <summary>
    /// Message Handler Plugin - OneWayRetryThenSucceedMessage_v1_0_Handler - This will generate an unhandled error and then eventuallt succeed if no retry logic is specified.
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", OneWayRetryThenSucceedMessage_v1_0_Handler.XsdMessageType)]
    public class OneWayRetryThenSucceedMessage_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#OneWayRetryThenSucceedMessage";

        /// <summary>
        /// Handle request response not supported with this handler
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // One-way only.
            throw new NotSupportedException("this handler does not support request response");
        }

        /// <summary>
        /// This will generate an unhandled error and then eventually succeed if no retry logic is specified.
        /// Above delivery count 3 it will include details in the log telling us that the attempt succeeded.
        /// </summary>
        public void Handle(object message)
        {
            // Null means either a null payload or a payload of another type.
            var diagnosticsMessage = message as OneWayRetryThenSucceedMessage;

            // A null payload is rejected without retry.
            if (diagnosticsMessage == null)
            {
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };
            }

            //Fail with a retry while the delivery count is <= 3 - after that we'll complete successfully.
            if (MessageProcessorContext.Current.DeliveryCount > 3)
            {
                // DeliveryCount 4 or more returns normally, for example deliveries 1 to 3 fail and
                // delivery 4 succeeds.
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2} Recieved diagnostics message: {1}.  This is > attempt 3 so the message will succeed", MessageProcessorContext.Current.MessageId, diagnosticsMessage.MessageID, this.GetType().FullName));
            }
            else
            {

                // Reached for DeliveryCount 3 or less.
                Logger.Instance.Warn(string.Format("Message Id:{0}, Type={2} Recieved diagnostics message: {1}.  This is <= attempt 3 so the message will be rejected for retry", MessageProcessorContext.Current.MessageId, diagnosticsMessage.MessageID, this.GetType().FullName));
                // Asks for redelivery so that DeliveryCount can reach 4.
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Diagnostic message rejected for retry") { RetrySupported = true };
            }
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(OneWayRetryThenSucceedMessage); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // One-way only.
            get { return false; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in HandleRequestResponse.
            get { return true; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed message.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - OneWayRetryThenFailMessage_v1_0_Handler - This will generate an unhandled error and then eventually dead letter if no retry logic is specified.
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", OneWayRetryThenFailMessage_v1_0_Handler.XsdMessageType)]
    public class OneWayRetryThenFailMessage_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#OneWayRetryThenFailMessage";

        /// <summary>
        /// Handle Request Response - not supported in this handler
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // One-way only.
            throw new NotSupportedException("this handler does not support request response");
        }

        /// <summary>
        /// This will generate an unhandled error and then eventually dead letter if no retry logic is specified.
        /// </summary>
        public void Handle(object message)
        {
            // Null means either a null payload or a payload of another type.
            var diagnosticsMessage = message as OneWayRetryThenFailMessage;

            // A null payload is rejected without retry.
            if (diagnosticsMessage == null)
            {
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };
            }

            //Fail with a retry while the delivery count is <= 3 - after that we'll reject without retry.
            if (MessageProcessorContext.Current.DeliveryCount > 3)
            {
                // From DeliveryCount 4 on, the retry flag switches to false, so deliveries 1 to 3
                // are retried and delivery 4 is rejected for good.
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2} Recieved diagnostics message: {1}.  This is > attempt 3 so the message will reject without retry", MessageProcessorContext.Current.MessageId, diagnosticsMessage.MessageID, this.GetType().FullName));
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Diagnostic message rejected no retry") { RetrySupported = false };
            }

            // DeliveryCount 3 or less.
            Logger.Instance.Warn(string.Format("Message Id:{0}, Type={2} Recieved diagnostics message: {1}.  This is <= attempt 3 so the message will be rejected for retry", MessageProcessorContext.Current.MessageId, diagnosticsMessage.MessageID, this.GetType().FullName));
            // Asks for redelivery until the count passes 3.
            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Diagnostic message rejected for retry") { RetrySupported = true };
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(OneWayRetryThenFailMessage); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // One-way only.
            get { return false; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in HandleRequestResponse.
            get { return true; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed message.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - OneWayFailAlwaysMessage_v1_0_Handler - simple example plugin of handling a always fail message as a one way
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", OneWayFailAlwaysMessage_v1_0_Handler.XsdMessageType)]
    public class OneWayFailAlwaysMessage_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#OneWayFailAlwaysMessage";

        /// <summary>
        /// Handle Request Response
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // One-way only.
            throw new NotSupportedException("this handler does not support request response");
        }

        /// <summary>
        /// Handle One Way - will always throw a retry style error.  This keeps the message moving round (head of the queue) until azure moves it along to dead letter on too many deliveries.
        /// </summary>
        public void Handle(object message)
        {
            // Null means either a null payload or a payload of another type.
            var diagnosticsMessage = message as OneWayFailAlwaysMessage;

            // A null payload is rejected without retry.
            if (diagnosticsMessage == null)
            {
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
                throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Null message recieved") { RetrySupported = false };
            }

            // This handler never succeeds, so the message ends only when the service bus delivery
            // limit is reached.
            Logger.Instance.Info(string.Format("Message Id:{0}, Type={2} Recieved diagnostics message: {1}.  This message will keep rejecting until Azure sees it exceed max delivery count", MessageProcessorContext.Current.MessageId, diagnosticsMessage.MessageID, this.GetType().FullName));
            // RetrySupported is always true, regardless of DeliveryCount.
            throw new DorveTec.ServiceBus.Exceptions.ApplicationException("Diagnostic message rejected for retry") { RetrySupported = true };
        }

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(OneWayFailAlwaysMessage); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // One-way only.
            get { return false; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in HandleRequestResponse.
            get { return true; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed message.
            get { return true; }
        }
    }

    /// <summary>
    /// Message Handler Plugin - OneWaySuccess_v1_0_Handler - simple example plugin of handling a always success message as a one way
    /// </summary>
    [Export(typeof(IHandleMessage))]
    [ExportMetadata("MessageType", OneWaySuccess_v1_0_Handler.XsdMessageType)]
    public class OneWaySuccess_v1_0_Handler : IHandleMessage
    {
        /// <summary>
        /// XSD Message Type
        /// </summary>
        public const string XsdMessageType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#OneWaySuccessMessage";

        /// <summary>
        /// Handle Request Response
        /// </summary>
        public object HandleRequestResponse(object message)
        {
            // One-way only.
            throw new NotSupportedException("this handler does not support request response");
        }

        /// <summary>
        /// Handle One Way
        /// </summary>
        public void Handle(object message)
        {
            // Null means either a null payload or a payload of another type.
            var request = message as OneWaySuccessMessage;

            // Unlike the other handlers, a null payload is only logged and not thrown, so it still
            // completes as a success.
            if (request == null)
                Logger.Instance.Warn(string.Format("{0} recieved a null message", this.GetType().FullName));
            else
                Logger.Instance.Info(string.Format("Message Id:{0}, Type={2}, Recieved diagnostics message: {1}", MessageProcessorContext.Current.MessageId, request.MessageID, this.GetType().FullName));
        }        

        /// <summary>
        /// Returns the Xsd message type
        /// </summary>
        public string InputMessageType
        {
            // Must match the ExportMetadata value.
            get { return XsdMessageType; }
        }

        /// <summary>
        /// Input Clr Type
        /// </summary>
        public Type InputClrMessageType
        {
            // Deserialization target type.
            get { return typeof(OneWaySuccessMessage); }
        }

        /// <summary>
        /// Does this handler support request response (2 way)?
        /// </summary>
        public bool HandlesRequestResponseMessages
        {
            // One-way only.
            get { return false; }
        }

        /// <summary>
        /// Does this handler support 1 way?
        /// </summary>
        public bool HandlesOneWayMessages
        {
            // Paired with the NotSupportedException in HandleRequestResponse.
            get { return true; }
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Same priority as the other diagnostic handlers.
            get { return 1; }
        }

        /// <summary>
        /// Does the incoming payload require deserialization?
        /// </summary>
        public bool DeserializeRequestMessage
        {
            // Receives a typed message.
            get { return true; }
        }
    }    
}
