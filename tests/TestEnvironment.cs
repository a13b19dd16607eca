using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using DorveTec.ServiceBus;
using DorveTec.ServiceBus.Receiver;
using Microsoft.ServiceBus.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Points the local stand-ins at a fresh folder for this run, and reads queues of the local
    /// Service Bus stand-in.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("SERVICEBUS_LOCAL_ROOT", Path.Combine(Root, "servicebus"));
            Environment.SetEnvironmentVariable("MESSAGING_LOCAL_ROOT", Path.Combine(Root, "messaging"));
            Environment.SetEnvironmentVariable("BIZTALK_LOCAL_ROOT", Directory.CreateDirectory(Path.Combine(Root, "biztalk")).FullName);
            // The receive loops hold pool threads; more of them keep the clients' send tasks moving.
            ThreadPool.SetMinThreads(16, 16);
        }

        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["ServiceBus"].ConnectionString; }
        }

        public static MessagingFactory Factory
        {
            get { return MessagingFactoryManager.GetMessagingFactory(ConnectionString); }
        }

        /// <summary>
        /// An entity path that no message can be sent to: a file stands where its parent folder
        /// would be.
        /// </summary>
        public static string UnwritablePath
        {
            get
            {
                var namespaceFolder = Directory.CreateDirectory(Path.Combine(Root, "servicebus", "tests")).FullName;
                File.WriteAllText(Path.Combine(namespaceFolder, "unwritable"), "");
                return "unwritable/requests";
            }
        }

        public static BrokeredMessage Receive(string queue, double seconds = 2)
        {
            return Factory.CreateMessageReceiver(queue, ReceiveMode.ReceiveAndDelete).Receive(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Takes every message now on the queue, by label.
        /// </summary>
        public static Dictionary<string, BrokeredMessage> Drain(string queue)
        {
            var messages = new Dictionary<string, BrokeredMessage>();
            BrokeredMessage message;
            while ((message = Receive(queue, 0)) != null)
            {
                messages[message.Label] = message;
            }
            return messages;
        }
    }

    /// <summary>
    /// The receiver as the host console runs it, on the test configuration.
    /// </summary>
    public class ReceiverFixture : IDisposable
    {
        private readonly ServiceBusManager _manager = new ServiceBusManager();

        public ReceiverFixture()
        {
            Assert.NotNull(TestEnvironment.Root);
            _manager.Configure();
            _manager.Start();
        }

        public void Dispose()
        {
            _manager.Stop();
            Thread.Sleep(1500);
        }
    }

    [CollectionDefinition("Receiver")]
    public class ReceiverCollection : ICollectionFixture<ReceiverFixture>
    {
    }
}
