/*
 * Implements ISimpleServiceBusClient for one named client configuration by building a fresh MEP
 * client for every call. The same Properties dictionary object is handed to each inner client.
 * Identity values set here, and any RoutingKey that AddRoutingKey writes, therefore stay in it for
 * later calls.
 */
using System;
using System.Collections.Generic;
using DorveTec.ServiceBus.Client.Configuration;
using DorveTec.ServiceBus.Client.MEP;
using DorveTec.ServiceBus.Serialization;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Client
{
    public class SimpleServiceBusClient : ISimpleServiceBusClient
    {
        private readonly string _clientName;

        public SimpleServiceBusClient(string clientName)
        {
            _clientName = clientName;
            Timeout = 60;
            Properties = new Dictionary<string, object>();
        }

        public int Timeout { get; set; }
        public Dictionary<string, object> Properties { get; set; }

        public string Username
        {
            set { ContextProperties.AddProperty(Properties, "Identity-Username", value); }
        }

        public string IdentityType
        {
            set { ContextProperties.AddProperty(Properties, "Identity-Type", value); }
        }

        public string IdentityActAs
        {
            set { ContextProperties.AddProperty(Properties, "Identity-ActAs", value); }
        }

        /// <summary>
        /// A new OneWayClient is built per call because it closes its sender after sending.
        /// </summary>
        public void Send<T>(T message)
        {
            var sendClient = new OneWayClient(_clientName);
            sendClient.Properties = Properties;
            sendClient.Send(message);
        }

        /// <summary>
        /// enqueueTime is stored as the UTC scheduled enqueue time without conversion.
        /// </summary>
        public void SendForDeliveryLater<T>(T message, DateTime enqueueTime)
        {
            var sendClient = new OneWayClient(_clientName);
            sendClient.Properties = Properties;
            sendClient.ScheduledEnqueueTime = enqueueTime;
            sendClient.Send(message);
        }

        /// <summary>
        /// Timeout is not passed here, so the RpcClient keeps its own one-minute default.
        /// </summary>
        public TResponse SendAndWaitForResponse<T, TResponse>(T message)
        {
            var rpcRequestClient = new RpcClient(_clientName);
            rpcRequestClient.Properties = Properties;
            return rpcRequestClient.SendRequestResponse<T, TResponse>(message);
        }

        /// <summary>
        /// Only this path uses Timeout, passing the int value to the scatter-gather client along
        /// with Properties.
        /// </summary>
        public ScatterGatherResponses<TResponse> SendAndWaitForLotsOfResponses<T, TResponse>(T message, int minimumResponses)
        {
            var client = new SessionScatterGatherMessagingClient<T, TResponse>(_clientName, Timeout);
            return client.SendScatterGather(message, minimumResponses, Properties);
        }
    }

}
