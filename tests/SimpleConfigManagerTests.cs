/*
 * Runs the SimpleConfigManager executable under mono as a child process, passing a template, an
 * output path and a settings file, then checks the written file or the exit code and printed
 * message. Each test instance creates its own folder under the run's root, so the files of one
 * test never meet another's.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs the program as its own process: System.Web's encoder, once loaded, switches Mono's
    /// configuration to the web one for the rest of the process.
    /// </summary>
    public class SimpleConfigManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder named by a
        /// GUID.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "config-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Standard output is read fully before waiting, so the child cannot stall on a full pipe;
        /// the exit code is asserted here and the output returned for the message checks.
        /// </summary>
        private static string RunProgram(int expectedExitCode, params string[] args)
        {
            var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorveTec.ALM.SimpleConfigManager.exe");
            var process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", program, string.Join(" ", args)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(expectedExitCode, process.ExitCode);
            return output;
        }

        [Fact]
        public void Fills_the_template_from_the_settings_and_the_machine_name()
        {
            var template = Path.Combine(_folder, "web.template.config");
            var settings = Path.Combine(_folder, "settings.xml");
            var output = Path.Combine(_folder, "web.config");
            // The template uses three placeholder forms: a name looked up in the settings file,
            // $(MachineName) and @@LocalMachineName@@, the last two both filled from the machine
            // name.
            File.WriteAllText(template, "server=__DbServer__;greeting=__Greeting__;host=$(MachineName);local=@@LocalMachineName@@");
            // The XML holds "a &lt; b", which parses to "a < b"; htmlEncodeOutput encodes it
            // again, so the output shows "&lt;".
            File.WriteAllText(settings, "<settings><setting name=\"__DbServer__\">db01</setting><setting name=\"__Greeting__\" htmlEncodeOutput=\"true\">a &lt; b</setting></settings>");

            RunProgram(0, template, output, settings);

            Assert.Equal(string.Format("server=db01;greeting=a &lt; b;host={0};local={0}", Environment.MachineName), File.ReadAllText(output));
        }

        [Fact]
        public void A_missing_argument_or_file_stops_with_its_message()
        {
            var existing = Path.Combine(_folder, "existing.xml");
            File.WriteAllText(existing, "<settings />");
            var missing = Path.Combine(_folder, "missing.xml");

            // Arguments are checked in order (input, output, settings), then the existence of the
            // input and settings files; each failure exits with 1 and names what is missing, and
            // the output path does not have to exist.
            Assert.Contains("The input file is not supplied", RunProgram(1));
            Assert.Contains("The output file is not supplied", RunProgram(1, existing));
            Assert.Contains("The settings file is not supplied", RunProgram(1, existing, "out.config"));
            Assert.Contains("The input file does not exist", RunProgram(1, missing, "out.config", existing));
            Assert.Contains("The settings file does not exist", RunProgram(1, existing, "out.config", missing));
        }
    }
}
