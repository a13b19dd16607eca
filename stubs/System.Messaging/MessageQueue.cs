// Stand-in for MSMQ (System.Messaging), a Windows service that can't be had here: the members that
// TestEventsManager calls, over a local queue kept as a folder of message files. The root folder comes
// from the MESSAGING_LOCAL_ROOT environment variable (default: messaging-local under the temp folder);
// a queue path such as ".\private$\TestEvents" names a folder beneath it, created on first use.
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Messaging
{
    public enum MessageQueueErrorCode
    {
        IOTimeout = -1072824293
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(MessageQueueErrorCode errorCode) : base(errorCode.ToString())
        {
            MessageQueueErrorCode = errorCode;
        }

        public MessageQueueErrorCode MessageQueueErrorCode { get; private set; }
    }

    public class Message
    {
        public string Id { get; internal set; }

        public string Label { get; set; }

        public object Body { get; set; }
    }

    public class MessageQueue : IDisposable
    {
        private static long _sequence;
        private readonly string _folder;

        public MessageQueue(string path)
        {
            var root = Environment.GetEnvironmentVariable("MESSAGING_LOCAL_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "messaging-local");
            }
            var name = path.TrimStart('.', '\\').Replace('\\', Path.DirectorySeparatorChar);
            _folder = Path.Combine(root, name);
            Directory.CreateDirectory(_folder);
        }

        public void Send(Message message)
        {
            var id = string.Format("{0:D19}-{1:D10}-{2:N}", DateTime.UtcNow.Ticks, Interlocked.Increment(ref _sequence), Guid.NewGuid());
            var tempFile = Path.Combine(_folder, id + ".tmp");
            File.WriteAllText(tempFile, message.Label + "\n" + Convert.ToString(message.Body));
            File.Move(tempFile, Path.Combine(_folder, id + ".msg"));
        }

        public void Purge()
        {
            foreach (var file in MessageFiles())
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Waits up to the timeout for a message and returns the head of the queue without removing it.
        /// </summary>
        public Message Peek(TimeSpan timeout)
        {
            var deadline = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (true)
            {
                var head = MessageFiles().FirstOrDefault();
                if (head != null)
                {
                    return Read(head);
                }
                if (DateTime.UtcNow >= deadline)
                {
                    throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits for a message and removes the head of the queue.
        /// </summary>
        public Message Receive()
        {
            var message = Peek(TimeSpan.MaxValue);
            return ReceiveById(message.Id);
        }

        public Message ReceiveById(string id)
        {
            var file = Path.Combine(_folder, id + ".msg");
            if (!File.Exists(file))
            {
                throw new InvalidOperationException("Message requested was not found in the queue specified.");
            }
            var message = Read(file);
            File.Delete(file);
            return message;
        }

        /// <summary>
        /// Walks the queue in arrival order; after reaching the end it also sees messages that
        /// arrive later.
        /// </summary>
        public MessageEnumerator GetMessageEnumerator2()
        {
            return new MessageEnumerator(this);
        }

        /// <summary>
        /// The queue holds no open handle between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        internal string[] MessageFiles()
        {
            return Directory.GetFiles(_folder, "*.msg").OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        internal static Message Read(string file)
        {
            var text = File.ReadAllText(file);
            var labelEnd = text.IndexOf('\n');
            return new Message { Id = Path.GetFileNameWithoutExtension(file), Label = text.Substring(0, labelEnd), Body = text.Substring(labelEnd + 1) };
        }
    }

    public class MessageEnumerator
    {
        private readonly MessageQueue _queue;
        private string _position = string.Empty;

        internal MessageEnumerator(MessageQueue queue)
        {
            _queue = queue;
        }

        public Message Current { get; private set; }

        public bool MoveNext()
        {
            foreach (var file in _queue.MessageFiles().Where(f => string.CompareOrdinal(f, _position) > 0))
            {
                _position = file;
                try
                {
                    Current = MessageQueue.Read(file);
                    return true;
                }
                catch (IOException)
                {
                    // Received by another reader meanwhile.
                }
            }
            return false;
        }
    }
}
