using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorveTec.ServiceBus;
using DorveTec.ServiceBus.Client;
using DorveTec.ServiceBus.Client.MEP;
using DorveTec.ServiceBus.Client.Routing;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Serialization;
using DorveTec.ServiceBus.Types.Diagnostics_v1_0;
using Microsoft.ServiceBus.Messaging;
using Xunit;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace BackEnd.Tests
{
    /// <summary>
    /// The senders of DorveTec.ServiceBus.Client on the local Service Bus stand-in; replies come from
    /// the receiver, or from ResponseMessageClient for the RpcClient family.
    /// </summary>
    [Collection("Receiver")]
    public class ClientTests
    {
        private static readonly string ConnectionString = TestEnvironment.ConnectionString;

        [Fact]
        public void MessagingClient_sends_a_labelled_message_with_its_properties()
        {
            // The InboxClient entry sends to the inbox queue, and the dictionary's entries show up
            // among the message's properties.
            new MessagingClient<TwoWaySuccessRequest>("InboxClient").Send(new TwoWaySuccessRequest { MessageID = "a" }, new Dictionary<string, object> { { "Tenant", 7 } });

            var message = new MyBrokeredMessage(TestEnvironment.Receive("inbox"));
            // The label is the contract namespace joined to the type name by #.
            Assert.Equal("http://dorvetec/servicebus/contracts/diagnostics/v1.0#TwoWaySuccessRequest", message.MessageType);
            Assert.Equal("application/json", message.MessageFormat);
            Assert.Equal(7, message.BaseMessage.Properties["Tenant"]);
            Assert.Equal("a", message.GetBody<TwoWaySuccessRequest>().MessageID);

            // Spelled out in full because ApplicationException in this file refers to the DorveTec
            // exception; sending a plain object through the untyped client throws the system one.
            Assert.Throws<System.ApplicationException>(() => new MessagingClient("InboxClient").Send(new object()));
        }

        [Fact]
        public void SendResponseMessage_lands_in_the_requesters_session()
        {
            new MessagingClient(ConnectionString, "replies", SerializationFormat.Json).SendResponseMessage("it failed", "session-1", true, "Server", "e-1");
            new MessagingClient(ConnectionString, "replies", SerializationFormat.Json).SendResponseMessage(new TwoWaySuccessResponse { MessageID = "b" }, "session-2");

            // The session is accepted in ReceiveAndDelete mode, so receiving removes the reply;
            // the zero-wait Receive returning null shows that session-2 held only its own message
            // and that session-1's error stayed apart from it.
            var session = TestEnvironment.Factory.CreateQueueClient("replies", ReceiveMode.ReceiveAndDelete).AcceptMessageSession("session-2");
            var reply = new MyBrokeredMessage(session.Receive());
            Assert.Equal("b", reply.GetBody<TwoWaySuccessResponse>().MessageID);
            Assert.False(reply.IsErrorMessage);
            Assert.Null(session.Receive(TimeSpan.Zero));

            var error = new MyBrokeredMessage(TestEnvironment.Factory.CreateQueueClient("replies", ReceiveMode.ReceiveAndDelete).AcceptMessageSession("session-1").Receive());
            Assert.True(error.IsErrorMessage);
            Assert.Equal("Server", error.ErrorSource);
            Assert.Equal("e-1", error.ErrorId);
            Assert.Equal("it failed", error.GetMessageAsException().Message);
        }

        [Fact]
        public void RequestResponseMessagingClient_replies_through_a_temporary_queue_that_it_deletes()
        {
            // Uses the SOAP data-contract format to check that the reply still deserializes to the
            // response type.
            var client = new RequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>(ConnectionString, "diagnostics", SerializationFormat.SoapMessageDataContract, 10);
            Assert.Equal("c", client.SendRequestResponse(new TwoWaySuccessRequest { MessageID = "c" }).MessageID);

            // The diagnostics responder always answers this request with an error reply, which the
            // client turns into the DorveTec exception, giving Server as the source and a
            // non-empty id.
            var error = Assert.Throws<ApplicationException>(() => new RequestResponseMessagingClient<TwoWayAlwaysFailRequest, object>(ConnectionString, "diagnostics").SendRequestResponse(new TwoWayAlwaysFailRequest()));
            Assert.Equal("Server", error.ErrorSource);
            Assert.NotEmpty(error.ErrorId);

            // No one answers on nowhere, so the call ends with ClientTimeoutException once the
            // wait of 2 runs out.
            var unanswered = new RequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>(ConnectionString, "nowhere", SerializationFormat.Json, 2);
            Assert.Throws<ClientTimeoutException>(() => unanswered.SendRequestResponse(new TwoWaySuccessRequest()));
            // A failed send is thrown at once, not turned into a timeout.
            var unsendable = new RequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>(ConnectionString, TestEnvironment.UnwritablePath, SerializationFormat.Json, 30);
            Assert.ThrowsAny<IOException>(() => unsendable.SendRequestResponse(new TwoWaySuccessRequest()));

            // After a short pause, no folder named by a GUID may remain under the namespace
            // folder; every temporary reply queue, including those of the failed and timed-out
            // calls, must have been deleted. queueName only satisfies TryParse.
            Thread.Sleep(500);
            Guid queueName;
            var namespaceFolder = Path.Combine(TestEnvironment.Root, "servicebus", "tests");
            Assert.DoesNotContain(Directory.GetDirectories(namespaceFolder), folder => Guid.TryParse(Path.GetFileName(folder), out queueName));
        }

        [Fact]
        public void SessionRequestResponseMessagingClient_by_connection_string_and_its_timeout()
        {
            // Requests go to diagnostics, and the reply comes back in a session on the fixed
            // responses queue rather than in a temporary queue.
            var client = new SessionRequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>(ConnectionString, "diagnostics", "responses", SerializationFormat.Json, 10);
            Assert.Equal("d", client.SendRequestResponse(new TwoWaySuccessRequest { MessageID = "d" }).MessageID);

            var unanswered = new SessionRequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>("UnansweredClient", 2);
            Assert.Throws<ClientTimeoutException>(() => unanswered.SendRequestResponse(new TwoWaySuccessRequest()));
            var unsendable = new SessionRequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>(ConnectionString, TestEnvironment.UnwritablePath, "responses", SerializationFormat.Json, 30);
            Assert.ThrowsAny<IOException>(() => unsendable.SendRequestResponse(new TwoWaySuccessRequest()));

            // The InboxClient entry lacks what a session client needs, so the constructor already
            // throws, before anything is sent.
            Assert.Throws<ConfigurationErrorsException>(() => new SessionRequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>("InboxClient"));
        }

        [Fact]
        public void SimpleServiceBusClient_sends_now_later_and_waits_for_replies()
        {
            // Each identity setting becomes its own message property, as the Identity-* assertions
            // below show.
            var client = new SimpleServiceBusClient("InboxClient") { Username = "alice", IdentityType = "User", IdentityActAs = "admin" };
            client.Send(new TwoWaySuccessRequest { MessageID = "e" });
            var message = TestEnvironment.Receive("inbox");
            Assert.Equal("alice", message.Properties["Identity-Username"]);
            Assert.Equal("User", message.Properties["Identity-Type"]);
            Assert.Equal("admin", message.Properties["Identity-ActAs"]);

            // Scheduled 2 seconds ahead, the message must be missing at half a second and must
            // arrive within 5.
            client.SendForDeliveryLater(new TwoWaySuccessRequest { MessageID = "f" }, DateTime.UtcNow.AddSeconds(2));
            Assert.Null(TestEnvironment.Receive("inbox", 0.5));
            Assert.Equal("f", new MyBrokeredMessage(TestEnvironment.Receive("inbox", 5)).GetBody<TwoWaySuccessRequest>().MessageID);

            var requester = new SimpleServiceBusClient("SessionRequestResponseClient");
            Assert.Equal("g", requester.SendAndWaitForResponse<TwoWaySuccessRequest, TwoWaySuccessResponse>(new TwoWaySuccessRequest { MessageID = "g" }).MessageID);
            // Waiting for one scatter-gather response should report exactly one received.
            Assert.Equal(1, requester.SendAndWaitForLotsOfResponses<ScatterGatherSuccessRequest, ScatterGatherSuccessResponse>(new ScatterGatherSuccessRequest { MessageID = "h" }, 1).NoResponses);
        }

        [Fact]
        public void OneWayClient_adds_the_routing_key_and_compresses_when_configured()
        {
            // CompressingClient takes its routing key from the router and compresses the body, so
            // the body has to be decompressed before GetBody.
            new OneWayClient("CompressingClient").Send(new OneWaySuccessMessage { MessageID = "i" });
            var message = new MyBrokeredMessage(TestEnvironment.Receive("inbox"));
            Assert.Equal("diagnostics.onewaysuccess", message.BaseMessage.Properties["RoutingKey"]);
            Assert.True(message.IsCompressed);
            message.DecompressMessage();
            Assert.Equal("i", message.GetBody<OneWaySuccessMessage>().MessageID);

            // A raw stream is sent with an explicit label; no routing key is added and the bytes
            // arrive unchanged.
            new OneWayClient("InboxClient").Send(new MemoryStream(Encoding.UTF8.GetBytes("raw body")), "urn:test#Raw");
            var raw = TestEnvironment.Receive("inbox");
            Assert.Equal("urn:test#Raw", raw.Label);
            Assert.False(raw.Properties.ContainsKey("RoutingKey"));
            Assert.Equal("raw body", new StreamReader(raw.GetBody<Stream>()).ReadToEnd());
        }

        /// <summary>
        /// Answers the next request on the rpc queue with a ResponseMessageClient, after
        /// decompressing it.
        /// </summary>
        private static Task Respond(Action<MyBrokeredMessage, ResponseMessageClient> reply)
        {
            // Runs on another thread so the RpcClient call in the test can block while waiting;
            // the request must reach the rpc queue within 10, and the reply goes to its ReplyTo
            // queue and ReplyToSessionId.
            return Task.Run(() =>
            {
                var request = new MyBrokeredMessage(TestEnvironment.Receive("rpc", 10));
                request.DecompressMessage();
                reply(request, new ResponseMessageClient(ConnectionString, request.BaseMessage.ReplyTo, request.BaseMessage.ReplyToSessionId));
            });
        }

        [Fact]
        public void RpcClient_gets_typed_stream_and_compressed_replies_from_ResponseMessageClient()
        {
            var responder = Respond((request, client) =>
            {
                // Compressing the reply checks that RpcClient decompresses before deserializing.
                client.CompressBody = true;
                client.SendResponse(new TwoWaySuccessResponse { MessageID = request.GetBody<TwoWaySuccessRequest>().MessageID });
            });
            Assert.Equal("j", new RpcClient("RpcClient").SendRequestResponse<TwoWaySuccessRequest, TwoWaySuccessResponse>(new TwoWaySuccessRequest { MessageID = "j" }).MessageID);
            // Wait rethrows any failure in the responder, wrapped in AggregateException, so a
            // broken reply fails the test instead of being lost.
            responder.Wait();

            responder = Respond((request, client) => client.SendResponse((MemoryStream)request.BaseMessage.GetBody<Stream>(), "urn:test#Echo"));
            var echo = new RpcClient("RpcClient").SendRequestResponse(new MemoryStream(Encoding.UTF8.GetBytes("echo me")), "urn:test#Echo");
            Assert.Equal("echo me", new StreamReader(echo).ReadToEnd());
            responder.Wait();
        }

        [Fact]
        public void RpcClient_throws_an_error_reply_and_times_out_without_one()
        {
            // The message, id, code and source of the error reply each map onto the thrown
            // exception's fields.
            var responder = Respond((request, client) => client.SendErrorResponse("bad request", "e-2", "400", "Responder"));
            var error = Assert.Throws<ApplicationException>(() => new RpcClient("RpcClient").SendRequestResponse<TwoWaySuccessRequest, TwoWaySuccessResponse>(new TwoWaySuccessRequest()));
            Assert.Equal("bad request", error.Message);
            Assert.Equal("e-2", error.ErrorId);
            Assert.Equal("400", error.ErrorCode);
            Assert.Equal("Responder", error.ErrorSource);
            responder.Wait();

            var unanswered = new RpcClient("UnansweredClient") { Timeout = TimeSpan.FromSeconds(2) };
            Assert.Throws<ClientTimeoutException>(() => unanswered.SendRequestResponse<TwoWaySuccessRequest, TwoWaySuccessResponse>(new TwoWaySuccessRequest()));
            // UnwritableClient is assumed to point at this path, so the test first checks that
            // TestEnvironment provides it; the send then fails with an IOException and is not
            // turned into a timeout.
            Assert.NotNull(TestEnvironment.UnwritablePath);
            Assert.ThrowsAny<IOException>(() => new RpcClient("UnwritableClient").SendRequestResponse<TwoWaySuccessRequest, TwoWaySuccessResponse>(new TwoWaySuccessRequest()));
        }

        [Fact]
        public void MessageTypeRouter_finds_exact_and_pattern_entries_else_the_defaults()
        {
            var router = new MessageTypeRouter();
            const string routed = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#OneWaySuccessMessage";
            // The exact entry for the OneWaySuccessMessage type gives both the client name and the
            // routing key.
            Assert.Equal("RoutingClient", router.GetMessageClientName(routed));
            Assert.Equal("diagnostics.onewaysuccess", router.GetMessageRoutingKey(routed));
            // The exact lookup ignores pattern entries, so OrderCreated falls back to the
            // defaults, DiagnosticsClient and default-key, even though a pattern below matches it.
            Assert.Equal("DiagnosticsClient", router.GetMessageClientName("urn:test#OrderCreated"));
            Assert.Equal("default-key", router.GetMessageRoutingKey("urn:test#OrderCreated"));

            // Pattern lookup maps OrderCreated to OrdersClient with key orders and other urn:test
            // types to TestClient; a type matched by no pattern, such as urn:other#Invoice, gets
            // the same defaults.
            Assert.Equal("OrdersClient", router.GetMessageClientNameUsingRegEx("urn:test#OrderCreated"));
            Assert.Equal("orders", router.GetRoutingKeyUsingRegEx("urn:test#OrderCreated"));
            Assert.Equal("TestClient", router.GetMessageClientNameUsingRegEx("urn:test#Invoice"));
            Assert.Equal("DiagnosticsClient", router.GetMessageClientNameUsingRegEx("urn:other#Invoice"));
            Assert.Equal("default-key", router.GetRoutingKeyUsingRegEx("urn:other#Invoice"));
        }
    }
}
