// Stand-in for the claims service that Fenvilor.ServiceBus.Bridge.ClaimsServiceAgent calls (a server
// that can't be had here): a WCF host of the ClaimsService contract over BasicHttpBinding, answering SubmitClaim
// with a new claim id for each request.
// Usage: ClaimsService.exe [address]; the address defaults to the ClaimsServiceAddress setting.
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading.Tasks;
using Fenvilor.ServiceBus.Bridge.ClaimsServiceAgent;

namespace ClaimsServiceStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ClaimsServiceHost : ClaimsService
    {
        public SubmitClaimResult SubmitClaim(SubmitClaimRequest SubmitClaimRequest)
        {
            var claimId = Guid.NewGuid().ToString();
            Console.WriteLine("Claim {0} submitted for {1}", claimId, SubmitClaimRequest.CustomerName);
            return new SubmitClaimResult { ClaimId = claimId };
        }

        public Task<SubmitClaimResult> SubmitClaimAsync(SubmitClaimRequest SubmitClaimRequest)
        {
            return Task.FromResult(SubmitClaim(SubmitClaimRequest));
        }

        public static ServiceHost Open(string address)
        {
            var host = new ServiceHost(new ClaimsServiceHost());
            host.AddServiceEndpoint(typeof(ClaimsService), new BasicHttpBinding(), address);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ClaimsServiceAddress"];
            var host = Open(address);
            Console.WriteLine("Claims service listening on {0}; press Enter to stop", address);
            Console.ReadLine();
            host.Close();
        }
    }
}
