// Stand-in for Azure Service Bus (a server that can't be had here): the message that LocalBroker
// stores and delivers.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.ServiceBus.Messaging
{
    public class BrokeredMessage
    {
        public BrokeredMessage(Stream messageBodyStream) : this(messageBodyStream, false)
        {
        }

        public BrokeredMessage(Stream messageBodyStream, bool ownsStream)
        {
            // Callers hand over streams left at the end of what they wrote: the body is the
            // stream's whole content.
            if (messageBodyStream.CanSeek)
            {
                messageBodyStream.Position = 0;
            }
            BodyStream = messageBodyStream;
            MessageId = Guid.NewGuid().ToString("N");
            TimeToLive = TimeSpan.MaxValue;
            Properties = new Dictionary<string, object>();
        }

        internal BrokeredMessage(StoredMessage stored, Guid lockToken)
        {
            BodyStream = new MemoryStream(stored.Body);
            MessageId = stored.MessageId;
            Label = stored.Label;
            ContentType = stored.ContentType;
            SessionId = stored.SessionId;
            ReplyTo = stored.ReplyTo;
            ReplyToSessionId = stored.ReplyToSessionId;
            TimeToLive = stored.TimeToLive;
            ScheduledEnqueueTimeUtc = stored.ScheduledEnqueueTimeUtc;
            Properties = stored.Properties;
            DeliveryCount = stored.DeliveryCount;
            LockToken = lockToken;
        }

        public string MessageId { get; set; }
        public string Label { get; set; }
        public string ContentType { get; set; }
        public string SessionId { get; set; }
        public string ReplyTo { get; set; }
        public string ReplyToSessionId { get; set; }
        public TimeSpan TimeToLive { get; set; }
        public DateTime ScheduledEnqueueTimeUtc { get; set; }
        public IDictionary<string, object> Properties { get; private set; }
        public int DeliveryCount { get; private set; }
        public Guid LockToken { get; private set; }

        public long Size
        {
            get { return BodyStream.Length; }
        }

        internal Stream BodyStream { get; set; }

        public T GetBody<T>()
        {
            // Casts the body stream to T, so only GetBody<Stream>() works in this stub; the real
            // GetBody<T> deserializes other types with DataContractSerializer, whereas this cast
            // throws InvalidCastException.
            return (T)(object)BodyStream;
        }

        internal StoredMessage ToStored()
        {
            var body = new MemoryStream();
            BodyStream.CopyTo(body);
            return new StoredMessage
            {
                MessageId = MessageId,
                Label = Label,
                ContentType = ContentType,
                SessionId = SessionId,
                ReplyTo = ReplyTo,
                ReplyToSessionId = ReplyToSessionId,
                TimeToLive = TimeToLive,
                ScheduledEnqueueTimeUtc = ScheduledEnqueueTimeUtc,
                Properties = new Dictionary<string, object>(Properties),
                Body = body.ToArray()
            };
        }
    }
}
