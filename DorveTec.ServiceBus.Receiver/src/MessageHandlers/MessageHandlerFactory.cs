using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using DorveTec.ServiceBus.Exceptions;
using DorveTec.ServiceBus.Receiver.Configuration;
using DorveTec.ServiceBus.Receiver.Spec;
using ApplicationException = DorveTec.ServiceBus.Exceptions.ApplicationException;

namespace DorveTec.ServiceBus.Receiver.MessageHandlers
{
    /// <summary>
    ///     The factory class which selects the right type of handler for a message
    /// </summary>
    public class MessageHandlerFactory
    {
        /// <summary>
        /// Lazily created by Instance; the static GetMefMessageHandler reads handlers through it,
        /// so the first lookup pays for the directory scan.
        /// </summary>
        private static MessageHandlerFactory _messageHandlerFactory;
        private static readonly Object MyLock = new Object();
        private readonly AggregateCatalog _catalog;
        private readonly CompositionContainer _container;

        /// <summary>
        /// Filled by ComposeParts in the constructor; Lazy means a handler part is only created
        /// when its Value is first read.
        /// </summary>
        [ImportMany] public IEnumerable<Lazy<IHandleMessage, IMessageHandlerMetaData>> MessageHandlers;

        /// <summary>
        ///     Create an instance of the Message Handler factory. Typically this will be called by
        ///     a DI containe
        /// </summary>
        public MessageHandlerFactory()
        {
            //An aggregate catalog that combines multiple catalogs
            _catalog = new AggregateCatalog();
            //Adds all the parts found in this assembly
            _catalog.Catalogs.Add(new AssemblyCatalog(GetType().Assembly));

            // Only the base directory is scanned, not subfolders, so plugin assemblies must sit
            // next to the host.
            var searchPath = AppDomain.CurrentDomain.BaseDirectory;
            Logger.Instance.Info(string.Format("Search path for MEF handlers: {0}", searchPath));
            //search the application base directory for any assemblies that has a service bus message handler
            _catalog.Catalogs.Add(new DirectoryCatalog(searchPath, "*.dll"));
            // Executables are scanned too, so handlers exported from the host .exe are found as
            // well as those in libraries.
            _catalog.Catalogs.Add(new DirectoryCatalog(searchPath, "*.exe"));

            //Create the CompositionContainer with the parts in the catalog
            _container = new CompositionContainer(_catalog);

            //Fill the imports of this object
            _container.ComposeParts(this);
        }

        /// <summary>
        /// Logs the type of the Lazy wrapper, not of the handler, so handler parts are not created
        /// just for logging.
        /// </summary>
        public void LogHandlersLoaded()
        {
            Logger.Instance.Info("Checking which handlers have been loaded from MEF");
            if (MessageHandlers != null)
                foreach (var handler in MessageHandlers)
                    Logger.Instance.Info(string.Format("Message Type={0} - Handler={1}", handler.Metadata.MessageType,
                        handler.GetType().FullName));
            Logger.Instance.Info("The above handlers have been loaded");
        }

        /// <summary>
        ///     The singleton instance of the message handler factory
        /// </summary>
        public static MessageHandlerFactory Instance
        {
            get
            {

                if (_messageHandlerFactory == null)
                    lock (MyLock)
                    {
                        // The second null check inside the lock keeps two threads that both saw
                        // null from building two factories and scanning twice.
                        if (_messageHandlerFactory == null) return _messageHandlerFactory = new MessageHandlerFactory();
                    }
                return _messageHandlerFactory;
            }
        }

        /// <summary>
        ///     Gets the message handler for a given messaget type
        /// </summary>
        /// <param name="messageType"></param>
        /// <returns></returns>
        public static IHandleMessage GetMessageHandler(string messageType)
        {
            // Lookup order is config override, then MEF, then the configured default; the first
            // non-null result wins.
            Logger.Instance.Debug(string.Format("Looking for handler for message type={0}", messageType));
            //if there is a matching handler specified in the config file then return that
            var handler = GetOverrideHandlerFromConfig(messageType);
            if (handler != null)
            {
                Logger.Instance.Debug(string.Format("Message type={0} is handled by {1} from override configuration",
                    messageType, handler.GetType().FullName));
                return handler;
            }

            //if there is a matching message handler discovered in the application base directory then this will match
            handler = GetMefMessageHandler(messageType);
            if (handler != null)
            {
                Logger.Instance.Debug(string.Format("Message type={0} is handled by {1} from MEF", messageType,
                    handler.GetType().FullName));
                return handler;
            }

            Logger.Instance.Debug(string.Format("Message type={0} is handled by the default handler", messageType));
            return GetDefaultHandler();
        }

        /// <summary>
        ///     Gets the message handlers which has been overriden in the config
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        ///     If MyHandlerType has been setup for type xxx in the config, returns MyHandlerType
        /// </remarks>
        public static IHandleMessage GetOverrideHandlerFromConfig(string messageType)
        {
            // With no handlers section configured, every type falls through to MEF.
            if (ServiceBusConfiguration.Current.MessageHandlers == null) return null;
            var messageHandlerSection = ServiceBusConfiguration.Current.MessageHandlers[messageType];
            // A configured entry with a type name that does not resolve throws rather than falling
            // back to MEF.
            return messageHandlerSection == null ? null : CreateHandler(messageHandlerSection.FullClassName);
        }

        /// <summary>
        ///     Gets the message handlers discovered by MEF
        /// </summary>
        /// <returns></returns>
        public static IHandleMessage GetMefMessageHandler(string messageType)
        {
            // If several parts export the same message type, the first in catalog order wins; a
            // type with no match yields null.
            return (from handler in Instance.MessageHandlers
                where handler.Metadata.MessageType == messageType
                select handler.Value).FirstOrDefault();
        }

        /// <summary>
        ///     Gets the default message handler for the messages which cannot be found by any other method
        /// </summary>
        /// <returns></returns>
        public static IHandleMessage GetDefaultHandler()
        {
            // The default handler is rebuilt on every call, so each unmatched message gets a new
            // instance.
            var typeName = ServiceBusConfiguration.Current.DefaultMessageHandler;
            return CreateHandler(typeName);
        }

        private static IHandleMessage CreateHandler(string typeName)
        {
            // Type.GetType needs an assembly-qualified name unless the type is in this assembly or
            // mscorlib.
            var type = Type.GetType(typeName);
            // RetrySupported is false because a bad type name will not fix itself on a retry.
            if (type == null)
                throw new ApplicationException(string.Format("The handler type {0} is incorrect or can not be created",
                    typeName))
                {
                    RetrySupported = false
                };
            // Needs a public parameterless constructor; a type that does not implement
            // IHandleMessage yields null, not an exception.
            var handler = Activator.CreateInstance(type) as IHandleMessage;
            return handler;
        }
    }
}
