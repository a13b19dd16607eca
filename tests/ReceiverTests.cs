using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DorveTec.ServiceBus.Client;
using DorveTec.ServiceBus.Receiver;
using DorveTec.ServiceBus.Receiver.MessageHandlers;
using DorveTec.ServiceBus.Receiver.MessageHandlers.Diagnostics;
using DorveTec.ServiceBus.Types.Diagnostics_v1_0;
using Microsoft.ServiceBus.Messaging;
using Xunit;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace BackEnd.Tests
{
    /// <summary>
    /// A DataContract type with no registered handler; its message type "urn:test#Unknown" resolves
    /// to UnknownMessageHandler in the lookup test below.
    /// </summary>
    [DataContract(Name = "Unknown", Namespace = "urn:test")]
    public class UnknownMessage
    {
        [DataMember]
        public string MessageID { get; set; }
    }

    /// <summary>
    /// The receiver as the host console runs it, fed through the same client calls and message types
    /// as the buttons of the diagnostics UI.
    /// </summary>
    [Collection("Receiver")]
    public class ReceiverTests
    {
        /// <summary>
        /// The sub-queue where dead-lettered messages of the diagnostics queue land.
        /// </summary>
        private const string DeadLetterQueue = "diagnostics/$DeadLetterQueue";
        /// <summary>
        /// The reason recorded when a handler's error does not allow a retry, so the message is
        /// dead-lettered without further attempts.
        /// </summary>
        private const string NoRetryReason = "Error - retries not supported for this error so deadlettering message";

        /// <summary>
        /// Drains the queue every 200 ms for up to 30 seconds until at least count distinct names
        /// have arrived, or returns whatever it has on timeout and leaves the count to the caller's
        /// asserts. Each key is the part of the label after '#', so "urn:test#Unknown" becomes
        /// "Unknown", and a later message with the same name overwrites an earlier one.
        /// </summary>
        private static Dictionary<string, BrokeredMessage> WaitForDeadLetters(int count)
        {
            var deadLetters = new Dictionary<string, BrokeredMessage>();
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (deadLetters.Count < count && DateTime.UtcNow < deadline)
            {
                foreach (var pair in TestEnvironment.Drain(DeadLetterQueue))
                {
                    deadLetters[pair.Key.Split('#')[1]] = pair.Value;
                }
                Thread.Sleep(200);
            }
            return deadLetters;
        }

        /// <summary>
        /// Sends one request through the "SessionRequestResponseClient" configuration and blocks
        /// until the reply arrives; an error reply surfaces as a thrown exception, which the
        /// two-way tests rely on.
        /// </summary>
        private static TResponse Request<TRequest, TResponse>(TRequest request)
        {
            return new SessionRequestResponseMessagingClient<TRequest, TResponse>("SessionRequestResponseClient", 10).SendRequestResponse(request);
        }

        [Fact]
        public void Handler_lookup_takes_config_then_MEF_then_the_default()
        {
            // The three cases follow the lookup order the test is named for: "urn:test#Overridden"
            // resolves through configuration, the handler's own XsdMessageType through its export,
            // and an unregistered type falls back to UnknownMessageHandler.
            Assert.IsType<OneWaySuccess_v1_0_Handler>(MessageHandlerFactory.GetMessageHandler("urn:test#Overridden"));
            Assert.IsType<TwoWaySuccessRequest_v1_0_Handler>(MessageHandlerFactory.GetMessageHandler(TwoWaySuccessRequest_v1_0_Handler.XsdMessageType));
            Assert.IsType<UnknownMessageHandler>(MessageHandlerFactory.GetMessageHandler("urn:test#Unknown"));

            // A misconfigured entry throws the DorveTec ApplicationException with RetrySupported
            // false, so it is treated as not worth retrying.
            var error = Assert.Throws<ApplicationException>(() => MessageHandlerFactory.GetMessageHandler("urn:test#Misconfigured"));
            Assert.False(error.RetrySupported);
        }

        [Fact]
        public void One_way_diagnostics_messages_are_completed_retried_or_dead_lettered()
        {
            // The one-way message types differ only in how their handlers behave (succeed, always
            // fail, dead-letter at once, retry then fail, retry then succeed), and the outcomes
            // asserted below follow from that behaviour.
            new MessagingClient<OneWaySuccessMessage>().Send(new OneWaySuccessMessage { MessageID = "1" });
            new MessagingClient<OneWayFailAlwaysMessage>().Send(new OneWayFailAlwaysMessage { MessageID = "2" });
            new MessagingClient<OneWayDeadLetterFirstAttemptMessage>().Send(new OneWayDeadLetterFirstAttemptMessage { MessageID = "3" });
            new MessagingClient<OneWayRetryThenFailMessage>().Send(new OneWayRetryThenFailMessage { MessageID = "4" });
            new MessagingClient<OneWayRetryThenSucceedMessage>().Send(new OneWayRetryThenSucceedMessage { MessageID = "5" });
            // Sending through the routing configuration leaves the client's RoutingKey property
            // set to "diagnostics.onewaysuccess" for this type.
            var routingClient = new SimpleServiceBusClient("RoutingClient");
            routingClient.Send(new OneWaySuccessMessage { MessageID = "6" });
            Assert.Equal("diagnostics.onewaysuccess", routingClient.Properties["RoutingKey"]);

            // Three dead letters are expected; the extra second afterwards lets the remaining
            // deliveries finish before the main queue is checked empty.
            var deadLetters = WaitForDeadLetters(3);
            Thread.Sleep(1000);
            // The keys are sorted because the dictionary does not fix an order.
            Assert.Equal(new[] { "OneWayDeadLetterFirstAttemptMessage", "OneWayFailAlwaysMessage", "OneWayRetryThenFailMessage" }, deadLetters.Keys.OrderBy(k => k));
            // The delivery count read here includes the delivery from the dead-letter queue.
            Assert.Equal(2, deadLetters["OneWayDeadLetterFirstAttemptMessage"].DeliveryCount);
            Assert.Equal(NoRetryReason, deadLetters["OneWayDeadLetterFirstAttemptMessage"].Properties["DeadLetterReason"]);
            // Both messages reach a delivery count of 5, but only the always-fail message kept
            // retry allowed throughout, so it records retries exhausted, while the retry-then-fail
            // message is dead-lettered by a final non-retryable error.
            Assert.Equal(5, deadLetters["OneWayRetryThenFailMessage"].DeliveryCount);
            Assert.Equal(NoRetryReason, deadLetters["OneWayRetryThenFailMessage"].Properties["DeadLetterReason"]);
            Assert.Equal(5, deadLetters["OneWayFailAlwaysMessage"].DeliveryCount);
            Assert.Equal("Error - Retries Exhausted", deadLetters["OneWayFailAlwaysMessage"].Properties["DeadLetterReason"]);
            // The two success messages and the one that succeeds on its fourth delivery are gone.
            Assert.Null(TestEnvironment.Receive("diagnostics", 0));
            Assert.Empty(TestEnvironment.Drain(DeadLetterQueue));
        }

        [Fact]
        public void Two_way_diagnostics_messages_get_replies_or_error_replies()
        {
            // A request-response round trip must return a reply carrying the request's MessageID.
            Assert.Equal("7", Request<TwoWaySuccessRequest, TwoWaySuccessResponse>(new TwoWaySuccessRequest { MessageID = "7" }).MessageID);

            var scatterGather = new SessionScatterGatherMessagingClient<ScatterGatherSuccessRequest, ScatterGatherSuccessResponse>("ScatterGatherClient");
            // Waits for one response; NoResponses counts the replies gathered.
            var responses = scatterGather.SendScatterGather(new ScatterGatherSuccessRequest { MessageID = "8" }, 1);
            Assert.Equal(1, responses.NoResponses);
            Assert.Equal("8", responses.Responses.Single().MessageID);
            // Reading UnwritablePath creates the file that blocks that path, and the
            // UnwritableClient send is then expected to fail with an IOException from the file
            // system.
            Assert.NotNull(TestEnvironment.UnwritablePath);
            Assert.ThrowsAny<IOException>(() => new SessionScatterGatherMessagingClient<ScatterGatherSuccessRequest, ScatterGatherSuccessResponse>("UnwritableClient").SendScatterGather(new ScatterGatherSuccessRequest(), 0));

            // The server's error reply comes back as the DorveTec exception, which the cast shows
            // derives from System.ApplicationException; it keeps the handler's text, the source
            // "Server" and a non-empty ErrorId.
            var alwaysFail = Assert.ThrowsAny<System.ApplicationException>(() => Request<TwoWayAlwaysFailRequest, object>(new TwoWayAlwaysFailRequest { MessageID = "9" }));
            Assert.Equal("This message will always return an error for diagnostics", alwaysFail.Message);
            Assert.Equal("Server", ((ApplicationException)alwaysFail).ErrorSource);
            Assert.NotEmpty(((ApplicationException)alwaysFail).ErrorId);

            // The fail-then-pass handler fails this request, and because request-response failures
            // are completed rather than retried, it never gets the later delivery it would pass
            // on.
            var failThenPass = Assert.Throws<ApplicationException>(() => Request<TwoWayFailThenPassRequest, TwoWayFailThenPassResponse>(new TwoWayFailThenPassRequest { MessageID = "10" }));
            Assert.Equal("Throwing error as retries < 2", failThenPass.Message);
            // Request-response failures are completed, not retried.
            Assert.Null(TestEnvironment.Receive("diagnostics", 0));
        }

        [Fact]
        public void Messages_no_handler_can_take_are_dead_lettered_or_answered_with_an_error()
        {
            // Sent one-way through DiagnosticsClient rather than the request-response client: the
            // two-way request and the unknown type are both dead-lettered without retry, each with
            // a delivery count of 2, which includes the receive from the dead-letter queue.
            new MessagingClient<TwoWaySuccessRequest>("DiagnosticsClient").Send(new TwoWaySuccessRequest { MessageID = "11" });
            new MessagingClient<UnknownMessage>("DiagnosticsClient").Send(new UnknownMessage { MessageID = "12" });

            var deadLetters = WaitForDeadLetters(2);
            Assert.Equal(NoRetryReason, deadLetters["TwoWaySuccessRequest"].Properties["DeadLetterReason"]);
            Assert.Equal(2, deadLetters["TwoWaySuccessRequest"].DeliveryCount);
            Assert.Equal(NoRetryReason, deadLetters["Unknown"].Properties["DeadLetterReason"]);
            Assert.Equal(2, deadLetters["Unknown"].DeliveryCount);

            // Through the request-response client, the same mismatches come back as error replies
            // instead, one for a one-way-only handler and one for an unknown type.
            var oneWayOnly = Assert.Throws<ApplicationException>(() => Request<OneWaySuccessMessage, object>(new OneWaySuccessMessage { MessageID = "13" }));
            Assert.Equal("The message handler does not support request response messaging", oneWayOnly.Message);
            var unknown = Assert.Throws<ApplicationException>(() => Request<UnknownMessage, object>(new UnknownMessage { MessageID = "14" }));
            Assert.Equal("The message is not supported", unknown.Message);
        }
    }

    /// <summary>
    /// This class sits outside the Receiver collection, so each test starts only the receiver it
    /// checks; because the assembly disables test parallelization, it never runs at the same time
    /// as the fixture's manager.
    /// </summary>
    public class ReceiverStopTests
    {
        [Fact]
        public void Stop_ends_the_receive_loops_and_later_messages_stay_on_the_queue()
        {
            Assert.NotNull(TestEnvironment.Root);
            var manager = new ServiceBusManager();
            manager.Configure();
            manager.Start();
            new MessagingClient<OneWaySuccessMessage>().Send(new OneWaySuccessMessage { MessageID = "before" });
            // The sleeps give the loops time to take the first message and then to exit after
            // Stop.
            Thread.Sleep(1500);
            manager.Stop();
            Thread.Sleep(1500);

            new MessagingClient<OneWaySuccessMessage>().Send(new OneWaySuccessMessage { MessageID = "after" });
            Thread.Sleep(1500);
            // Only the message sent after Stop should still be on the queue.
            var messages = TestEnvironment.Drain("diagnostics");
            Assert.Single(messages);
        }

        [Fact]
        public void A_processor_keeps_receiving_after_an_error_reply_cannot_be_sent()
        {
            // A lone processor listens on its own "survivor" queue; Start runs the receive loop
            // and blocks, so it runs on a pool task.
            var processor = new MessageProcessor("Survivor", TestEnvironment.ConnectionString, 1, "survivor");
            var loop = Task.Run(() => processor.Start());
            var sender = TestEnvironment.Factory.CreateMessageSender("survivor");
            // No handler answers request-response for this type, and the error reply's send fails.
            sender.Send(new BrokeredMessage(new MemoryStream()) { Label = "urn:test#Unknown", ContentType = "text/plain", ReplyTo = TestEnvironment.UnwritablePath, ReplyToSessionId = "s" });
            Thread.Sleep(1500);
            // Had the failed error reply ended the loop, this message would still be waiting on
            // the queue.
            new MessagingClient<OneWaySuccessMessage>(TestEnvironment.ConnectionString, "survivor").Send(new OneWaySuccessMessage { MessageID = "later" });
            Thread.Sleep(2500);

            Assert.Null(TestEnvironment.Receive("survivor", 0));
            // Clearing Enabled ends the loop, and the task must then finish within five seconds.
            processor.Enabled = false;
            Assert.True(loop.Wait(5000));
        }
    }
}
