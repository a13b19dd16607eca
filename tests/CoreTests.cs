/*
 * Checks the messaging core without a running receiver: the wrapped BrokeredMessage's type,
 * format, compression and error properties, the compression helper, the serializer in each format,
 * message-type lookup from the DataContract, and the body-logging setting. Each test builds its
 * own messages and streams, so the tests share nothing but the SuccessType constant.
 */
using System;
using System.IO;
using System.Text;
using DorveTec.ServiceBus;
using DorveTec.ServiceBus.Compression;
using DorveTec.ServiceBus.Extensions;
using DorveTec.ServiceBus.Serialization;
using DorveTec.ServiceBus.Types.Diagnostics_v1_0;
using Microsoft.ServiceBus.Messaging;
using Xunit;

namespace BackEnd.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The expected message type of TwoWaySuccessRequest, a namespace and a name joined by '#'.
        /// </summary>
        private const string SuccessType = "http://dorvetec/servicebus/contracts/diagnostics/v1.0#TwoWaySuccessRequest";

        [Fact]
        public void MyBrokeredMessage_carries_type_format_and_a_compressed_body_that_comes_back()
        {
            var request = new TwoWaySuccessRequest { MessageID = "m-1" };
            // Setting MessageType is expected to write both the wrapped message's Label and its
            // "MessageType" property, as the asserts below check.
            var message = new MyBrokeredMessage(new BrokeredMessage(request.Serialize(SerializationFormat.Json)))
            {
                MessageType = request.GetMessageType(),
                MessageFormat = Serializer.GetContentType(SerializationFormat.Json)
            };
            Assert.Equal(SuccessType, message.BaseMessage.Label);
            Assert.Equal(SuccessType, message.BaseMessage.Properties["MessageType"]);
            // A freshly wrapped message reports neither compression nor an expected response.
            Assert.False(message.IsCompressed);
            Assert.False(message.ExpectsResponse);

            // Compressing and then decompressing in place must leave a body that GetBody can still
            // read in its original JSON format.
            message.CompressMessage();
            Assert.True(message.IsCompressed);
            message.DecompressMessage();
            Assert.False(message.IsCompressed);
            Assert.Equal("m-1", message.GetBody<TwoWaySuccessRequest>().MessageID);
        }

        [Fact]
        public void An_error_message_becomes_the_DorveTec_exception_with_its_properties()
        {
            var body = new MemoryStream();
            // The error text is written as the body in Binary format, and GetMessageAsException
            // reads it back as the exception message.
            Serializer.Serialize(body, "it failed", SerializationFormat.Binary);
            var message = new MyBrokeredMessage(new BrokeredMessage(body)) { ErrorId = "e-1", ErrorSource = "Server", ErrorCode = "42" };
            // Setting the error fields alone does not mark the message as an error; IsErrorMessage
            // turns true only once the "IsError" property holds "True".
            Assert.False(message.IsErrorMessage);
            message.BaseMessage.Properties["IsError"] = "True";
            Assert.True(message.IsErrorMessage);

            var exception = message.GetMessageAsException();
            Assert.Equal("it failed", exception.Message);
            Assert.Equal("e-1", exception.ErrorId);
            Assert.Equal("Server", exception.ErrorSource);
            Assert.Equal("42", exception.ErrorCode);
            // RetrySupported comes out true even though no property on the message set it.
            Assert.True(exception.RetrySupported);
        }

        [Fact]
        public void CompressionHelper_round_trips_and_reads_the_Compressed_flag()
        {
            // A run of 1000 identical characters compresses well, so the compressed length must
            // fall below the original's.
            var original = Encoding.UTF8.GetBytes(new string('x', 1000));
            var compressed = CompressionHelper.Compress(new MemoryStream(original));
            Assert.True(compressed.Length < original.Length);
            // Decompress returns a MemoryStream here, and its bytes must equal the input exactly.
            Assert.Equal(original, ((MemoryStream)CompressionHelper.Decompress(compressed)).ToArray());

            // IsMessageBodyCompressed reads the "Compressed" property, and an absent property
            // counts as not compressed.
            var message = new BrokeredMessage(new MemoryStream());
            Assert.False(CompressionHelper.IsMessageBodyCompressed(message));
            message.Properties["Compressed"] = true;
            Assert.True(CompressionHelper.IsMessageBodyCompressed(message));
        }

        [Fact]
        public void Serializer_round_trips_each_format_and_writes_strings_as_text()
        {
            // Each of the three formats must round-trip a response object and map its content type
            // back to the same format.
            foreach (var format in new[] { SerializationFormat.SoapMessageDataContract, SerializationFormat.Json, SerializationFormat.Binary })
            {
                var stream = new TwoWaySuccessResponse { MessageID = "r-1" }.Serialize(format);
                // Rewinding makes the read start at the first byte, whatever position Serialize
                // left the stream at.
                stream.Position = 0;
                var copy = (TwoWaySuccessResponse)Serializer.Deserialize(stream, typeof(TwoWaySuccessResponse), format);
                Assert.Equal("r-1", copy.MessageID);
                Assert.Equal(format, Serializer.GetSerializationFormat(Serializer.GetContentType(format)));

                // A string is written as its raw text in every format, so a plain StreamReader
                // reads back exactly "plain".
                var text = "plain".Serialize(format);
                text.Position = 0;
                Assert.Equal("plain", new StreamReader(text).ReadToEnd());
            }
            // An unrecognised content type maps to Undefined rather than throwing.
            Assert.Equal(SerializationFormat.Undefined, Serializer.GetSerializationFormat("application/unknown"));
        }

        [Fact]
        public void GetMessageType_needs_a_DataContract()
        {
            Assert.Equal(SuccessType, new TwoWaySuccessRequest().GetMessageType());
            // A type without a DataContract attribute makes GetMessageType throw
            // System.ApplicationException with this exact text.
            var error = Assert.Throws<System.ApplicationException>(() => new object().GetMessageType());
            Assert.Equal("No message type attributes specified", error.Message);
        }

        [Fact]
        public void LogMessageBodies_comes_from_appSettings_and_the_body_stays_ready_to_send()
        {
            // The value comes from the test configuration's appSettings, which must switch body
            // logging on for the logging path below to run.
            Assert.True(Config.LogMessageBodies);
            var body = new MemoryStream(Encoding.UTF8.GetBytes("body text"));
            // The stream is left at its end, as it would be after writing; logging must rewind it
            // to 0 so the whole body can still be sent.
            body.Position = body.Length;
            Logger.LogMessageBody(body);
            Assert.Equal(0, body.Position);
        }
    }
}
