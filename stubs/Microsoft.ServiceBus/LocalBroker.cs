// Stand-in for Azure Service Bus (a server that can't be had here): a local broker that keeps each
// queue as a folder of message files, so that separate processes share it. The root folder comes from
// the SERVICEBUS_LOCAL_ROOT environment variable (default: servicebus-local under the temp folder); the
// host of the connection string's Endpoint names the namespace folder beneath it. Queues are created
// on first use. A message file is published and claimed by an atomic rename, so competing receivers
// never get the same message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Microsoft.ServiceBus.Messaging
{
    [Serializable]
    internal class StoredMessage
    {
        public string FileName;
        public string MessageId;
        public string Label;
        public string ContentType;
        public string SessionId;
        public string ReplyTo;
        public string ReplyToSessionId;
        public TimeSpan TimeToLive;
        public DateTime ScheduledEnqueueTimeUtc;
        public DateTime EnqueuedTimeUtc;
        public int DeliveryCount;
        public Dictionary<string, object> Properties;
        public byte[] Body;
    }

    internal class LocalBroker
    {
        public const string RootVariable = "SERVICEBUS_LOCAL_ROOT";
        private const int MaxDeliveryCount = 10;
        private const string DeadLetterQueue = "$DeadLetterQueue";
        private const string LockedFolder = ".locked";
        private static readonly object ReceiveLock = new object();
        private static long _sequence;
        private readonly string _namespace = "default";

        public LocalBroker(string connectionString)
        {
            foreach (var part in connectionString.Split(';'))
            {
                var pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("Endpoint", StringComparison.OrdinalIgnoreCase))
                {
                    _namespace = new Uri(pair[1].Trim()).Host;
                }
            }
        }

        public string QueueFolder(string path)
        {
            var root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "servicebus-local");
            }
            return Path.Combine(root, _namespace, path.Replace('/', Path.DirectorySeparatorChar));
        }

        public void Send(string path, BrokeredMessage message)
        {
            var stored = message.ToStored();
            stored.EnqueuedTimeUtc = DateTime.UtcNow;
            Publish(QueueFolder(path), stored);
        }

        /// <summary>
        /// Waits up to the timeout for the first available message, in arrival order; with a session
        /// id only that session's messages are available.
        /// </summary>
        public BrokeredMessage Receive(string path, ReceiveMode mode, string sessionId, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                var message = TryReceive(QueueFolder(path), mode, sessionId);
                if (message != null || DateTime.UtcNow >= deadline)
                {
                    return message;
                }
                Thread.Sleep(50);
            }
        }

        public void Complete(string path, Guid lockToken)
        {
            // While the .locked folder exists, an unknown lock token is silently ignored here,
            // since File.Delete skips a missing file; Azure Service Bus throws
            // MessageLockLostException instead.
            File.Delete(LockedFile(QueueFolder(path), lockToken));
        }

        public void Abandon(string path, Guid lockToken)
        {
            var folder = QueueFolder(path);
            var lockedFile = LockedFile(folder, lockToken);
            File.Move(lockedFile, Path.Combine(folder, Read(lockedFile).FileName));
        }

        public void DeadLetter(string path, Guid lockToken, string reason, string description)
        {
            var folder = QueueFolder(path);
            var lockedFile = LockedFile(folder, lockToken);
            MoveToDeadLetter(folder, lockedFile, Read(lockedFile), reason, description);
        }

        private BrokeredMessage TryReceive(string folder, ReceiveMode mode, string sessionId)
        {
            // A queue that was never sent to just gives null after the timeout, whereas Azure
            // Service Bus throws for a queue that does not exist.
            if (!Directory.Exists(folder))
            {
                return null;
            }

            // One receiver of this process at a time: Mono refuses to rewrite a file that another
            // thread of the process still has open.
            lock (ReceiveLock)
            {
                return TryClaim(folder, mode, sessionId);
            }
        }

        private BrokeredMessage TryClaim(string folder, ReceiveMode mode, string sessionId)
        {
            foreach (var file in Directory.GetFiles(folder, "*.msg").OrderBy(f => f, StringComparer.Ordinal))
            {
                try
                {
                    var candidate = Read(file);
                    // The session id only filters messages: unlike an Azure session receiver, no
                    // session lock is taken, so two receivers can get messages of the same session
                    // at once.
                    if ((sessionId != null && candidate.SessionId != sessionId) || candidate.ScheduledEnqueueTimeUtc > DateTime.UtcNow)
                    {
                        continue;
                    }

                    var lockToken = Guid.NewGuid();
                    var lockedFile = LockedFile(folder, lockToken);
                    Directory.CreateDirectory(Path.GetDirectoryName(lockedFile));
                    // A claimed file stays in .locked until Complete, Abandon or DeadLetter.
                    // Unlike Azure Service Bus, the lock never expires, so a receiver that stops
                    // mid-message leaves the message undelivered for good.
                    File.Move(file, lockedFile);
                    var stored = Read(lockedFile);

                    if (DateTime.UtcNow - stored.EnqueuedTimeUtc > stored.TimeToLive)
                    {
                        File.Delete(lockedFile);
                        continue;
                    }
                    if (stored.DeliveryCount >= MaxDeliveryCount)
                    {
                        MoveToDeadLetter(folder, lockedFile, stored, "MaxDeliveryCountExceeded", "The message was delivered too many times");
                        continue;
                    }

                    stored.DeliveryCount++;
                    if (mode == ReceiveMode.ReceiveAndDelete)
                    {
                        File.Delete(lockedFile);
                    }
                    else
                    {
                        Write(lockedFile, stored);
                    }
                    return new BrokeredMessage(stored, lockToken);
                }
                catch (Exception e) when (e is IOException || e is SerializationException)
                {
                    // Another receiver claimed this message first.
                }
            }
            return null;
        }

        private void MoveToDeadLetter(string folder, string lockedFile, StoredMessage stored, string reason, string description)
        {
            stored.Properties["DeadLetterReason"] = reason;
            stored.Properties["DeadLetterErrorDescription"] = description;
            Publish(Path.Combine(folder, DeadLetterQueue), stored);
            File.Delete(lockedFile);
        }

        private static void Publish(string folder, StoredMessage stored)
        {
            Directory.CreateDirectory(folder);
            stored.FileName = string.Format("{0:D19}-{1:D10}-{2:N}.msg", DateTime.UtcNow.Ticks, Interlocked.Increment(ref _sequence), Guid.NewGuid());
            var tempFile = Path.Combine(folder, stored.FileName + ".tmp");
            Write(tempFile, stored);
            File.Move(tempFile, Path.Combine(folder, stored.FileName));
        }

        private static string LockedFile(string folder, Guid lockToken)
        {
            return Path.Combine(folder, LockedFolder, lockToken + ".msg");
        }

        private static StoredMessage Read(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return (StoredMessage)new BinaryFormatter().Deserialize(stream);
            }
        }

        private static void Write(string file, StoredMessage stored)
        {
            using (var stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, stored);
            }
        }
    }
}
