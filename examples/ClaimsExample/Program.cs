using System;
using Fenvilor.ServiceBus.Bridge.ClaimsServiceAgent;

namespace ClaimsExample
{
    /// <summary>
    /// Submits a claim through ClaimsServiceClient, once with SubmitClaim and once with
    /// SubmitClaimAsync, and prints the claim ids the service gave.
    /// Usage: ClaimsExample.exe [customerName]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var request = new SubmitClaimRequest { CustomerName = args.Length > 0 ? args[0] : "Example Customer" };
            var client = new ClaimsServiceClient("ClaimsService");

            Console.WriteLine("SubmitClaim: claim id {0}", client.SubmitClaim(request).ClaimId);
            Console.WriteLine("SubmitClaimAsync: claim id {0}", client.SubmitClaimAsync(request).Result.ClaimId);

            client.Close();
        }
    }
}
