/*
 * Contract for a bus client offering one-way sends, single-reply requests and multi-reply
 * scatter-gather, with write-only identity settings and a property dictionary sent with messages.
 */
using System.Collections.Generic;

namespace DorveTec.ServiceBus.Client
{
    public interface ISimpleServiceBusClient
    {
        string IdentityActAs { set; }
        string IdentityType { set; }
        int Timeout { get; set; }
        string Username { set; }

        Dictionary<string, object> Properties { get; set; }

        void Send<T>(T message);
        ScatterGatherResponses<TResponse> SendAndWaitForLotsOfResponses<T, TResponse>(T message, int minimumResponses);
        TResponse SendAndWaitForResponse<T, TResponse>(T message);
    }
}
