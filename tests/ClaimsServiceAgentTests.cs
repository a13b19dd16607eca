/*
 * Starts the claims host and the example client as separate mono processes, with output
 * redirected, and compares the claim ids the host reports against what the example prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The claims example submits through ClaimsServiceClient to the stand-in claims service; both run
    /// as their own processes, since WCF in this one would reload its configuration.
    /// </summary>
    public class ClaimsServiceAgentTests
    {
        /// <summary>
        /// The program is resolved against the test's base folder and put in quotes, so a path with
        /// spaces stays one argument.
        /// </summary>
        private static Process Start(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), arguments))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        [Fact]
        public void SubmitClaim_and_SubmitClaimAsync_return_the_claim_id_the_service_gave()
        {
            var host = Start("ClaimsService.exe", "http://127.0.0.1:8731/ClaimsService");
            try
            {
                // Reading the banner blocks until the host is ready, so the example does not start
                // before the service listens.
                Assert.StartsWith("Claims service listening", host.StandardOutput.ReadLine());
                var example = Start("ClaimsExample.exe", "\"Test Customer\"");
                Assert.True(example.WaitForExit(60000));
                Assert.Equal(0, example.ExitCode);

                // Each later host line has the claim id as its second space-separated word; the
                // two calls must get different ids, which the example prints in order, SubmitClaim
                // first.
                var first = host.StandardOutput.ReadLine().Split(' ')[1];
                var second = host.StandardOutput.ReadLine().Split(' ')[1];
                Assert.NotEqual(first, second);
                Assert.Equal(string.Format("SubmitClaim: claim id {0}{2}SubmitClaimAsync: claim id {1}{2}", first, second, Environment.NewLine), example.StandardOutput.ReadToEnd());
            }
            finally
            {
                // Killing in finally makes sure the host does not outlive the test and keep port
                // 8731 if an assertion fails.
                host.Kill();
            }
        }
    }
}
