/*
 * Builds receiving message processors from configuration and runs them. Configure creates one
 * processor per thread of each listener and logs the handlers the factory found. Start enables
 * each processor and runs it on its own task, so Configure must come first. Stop only clears each
 * processor's Enabled flag.
 */
using System;
using System.Collections.Generic;
using DorveTec.ServiceBus.Receiver.MessageHandlers;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Receiver.Configuration;
using System.Threading.Tasks;
using System.Configuration;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace DorveTec.ServiceBus.Receiver
{
    public class ServiceBusManager
    {
        private List<MessageProcessor> _messageProcessors = new List<MessageProcessor>();
        private List<Task> _tasks = new List<Task>();

        private static readonly Object _MyLock = new Object();
        private static volatile ServiceBusManager _instance;
        /// <summary>
        /// Double-checked lock: the second check under the lock stops two racing threads from each
        /// creating an instance.
        /// </summary>
        public static ServiceBusManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_MyLock)
                    {
                        if (_instance == null)
                            _instance = new ServiceBusManager();
                    }
                }
                return _instance;
            }
        }

        public void Configure()
        {
            var config = ServiceBusConfiguration.Current;
            if (config == null)
                throw new ApplicationException("Please supply the dorvetec.servicebus.receiver receiver configuration");
            foreach (ListenerElement l in config.Listeners)
            {
                var noThreads = l.NoThreads;
                // Runs NoThreads times with indexes 0 to NoThreads-1, so NoThreads=3 gives
                // processors 0, 1 and 2; zero gives none.
                for (var i = 0; i <= noThreads - 1; i++)
                {
                    var connectionString =
                        ConfigurationManager.ConnectionStrings[l.ConnectionStringName].ConnectionString;
                    var p = new MessageProcessor(l.Name, connectionString, i, l.MessagingEntity, 0);
                    _messageProcessors.Add(p);
                }
            }

            // Reading Instance here builds the factory and runs MEF discovery at configure time.
            MessageHandlerFactory.Instance.LogHandlersLoaded();
        }

        public void Start()
        {
            foreach(var p in _messageProcessors)
            {
                // Each task's lambda gets its own local copy of the processor.
                var p1 = p;
                p.Enabled = true;
                _tasks.Add( Task.Factory.StartNew(() => p1.Start()));
            }
           
        }
        public void Stop()
        {
            foreach (var p in _messageProcessors)
            {
                p.Enabled = false;
            }
        }

    }
}
