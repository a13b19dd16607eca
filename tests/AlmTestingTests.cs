/*
 * Runs the DorveTec ALM testing helpers against local things that stand for the real systems: a
 * pyftpdlib server process serving a folder, an XML file under BIZTALK_LOCAL_ROOT as the BizTalk
 * management database, the file-backed message queue for test events, and plain folders and files.
 * Each test acts through a helper and then checks the result by reading the folder or XML file
 * directly, not through the helper. Where a helper waits, the test starts a background task that
 * makes the awaited event, file or message appear partway through the wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using DorveTec.ALM.Testing.BizTalk;
using DorveTec.ALM.Testing.Ftp;
using DorveTec.ALM.Testing.IO;
using DorveTec.ALM.Testing.TestEvents;
using Xunit;

namespace BackEnd.Tests
{
    public class AlmTestingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test method, so each test gets its own GUID-named
        /// folder under TestEnvironment.Root and no two tests share files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "alm-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void FtpHelper_uploads_byte_for_byte_lists_and_deletes()
        {
            var serverFolder = Directory.CreateDirectory(Path.Combine(_folder, "ftp")).FullName;
            var local = Directory.CreateDirectory(Path.Combine(_folder, "local")).FullName;
            // The tree is two levels deep (sub/deeper), so the upload has to recurse, not just
            // copy the top folder.
            Directory.CreateDirectory(Path.Combine(local, "sub", "deeper"));
            File.WriteAllText(Path.Combine(local, "a.txt"), "first\nsecond\n");
            // Because 7 and 256 share no factor, i * 7 cast to byte (for example 37 * 7 = 259,
            // which wraps to 3) runs through all 256 byte values four times over 1024 bytes, so
            // any text-mode rewriting of line endings or high bytes would fail the byte-for-byte
            // comparison.
            var binary = Enumerable.Range(0, 1024).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(local, "sub", "b.bin"), binary);
            File.WriteAllText(Path.Combine(local, "sub", "deeper", "c.txt"), "third");

            // The -w flag grants write access, which the uploads and deletes need; the fixed port
            // 21 means only one such server can listen at a time.
            var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p 21 -w -u tester -P secret -d \"{0}\"", serverFolder)) { UseShellExecute = false });
            try
            {
                // Polls until a TCP connect succeeds, every 200 ms for up to 15 seconds, and then
                // rethrows the last SocketException, so the helper is never used before the server
                // listens.
                var deadline = DateTime.UtcNow.AddSeconds(15);
                while (true)
                {
                    try { using (new TcpClient("127.0.0.1", 21)) break; }
                    catch (SocketException) { if (DateTime.UtcNow > deadline) throw; Thread.Sleep(200); }
                }
                var ftp = new FtpHelper { ServerAdress = "127.0.0.1", Login = "tester", Password = "secret" };

                // An empty remote path puts the local tree's contents straight into the server's
                // root folder.
                ftp.UploadDirectory(local, "");
                Assert.Equal(binary, File.ReadAllBytes(Path.Combine(serverFolder, "sub", "b.bin")));
                Assert.Equal("third", File.ReadAllText(Path.Combine(serverFolder, "sub", "deeper", "c.txt")));
                // Only top-level entries are listed, with their full paths; sorting is needed
                // because the server's order is not fixed.
                Assert.Equal(new[] { "/a.txt", "/sub" }, ftp.DirectoryListing("/").OrderBy(p => p));

                ftp.DeleteFtpFile("/a.txt");
                Assert.False(File.Exists(Path.Combine(serverFolder, "a.txt")));

                // Assert.Empty would throw DirectoryNotFoundException if /sub had gone, so this
                // also checks that clearing keeps the directory and removes only what is in it.
                ftp.ClearFtpDirectory("/sub");
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(serverFolder, "sub")));

                // Uploading again first makes /sub non-empty, so the delete has to remove a
                // populated directory.
                ftp.UploadDirectory(local, "/sub");
                ftp.DeleteFtpDirectory("/sub");
                Assert.False(Directory.Exists(Path.Combine(serverFolder, "sub")));
            }
            finally
            {
                // Killing in finally stops a failing test from leaving the server running and
                // holding port 21.
                server.Kill();
            }
        }

        /// <summary>
        /// Single throws unless exactly one element has the given name; the Status attribute comes
        /// back as a string, or null if it is absent.
        /// </summary>
        private static string Status(XDocument database, string element, string nameAttribute, string name)
        {
            return (string)database.Descendants(element).Single(e => (string)e.Attribute(nameAttribute) == name).Attribute("Status");
        }

        [Fact]
        public void BizTalk_helpers_change_orchestrations_and_send_ports_in_the_management_database()
        {
            // BIZTALK_LOCAL_ROOT must be set; Path.Combine throws ArgumentNullException when it is
            // not.
            var file = Path.Combine(Environment.GetEnvironmentVariable("BIZTALK_LOCAL_ROOT"), "biztalkmgmtdb.xml");
            // Orders starts in mixed states (an Enlisted and an Unenlisted orchestration, a
            // Stopped and a Bound send port), while Other serves as the control, showing that
            // helpers change only the application they are given.
            File.WriteAllText(file,
                "<ManagementDatabase>" +
                "<Application Name=\"Orders\"><Orchestration FullName=\"Orders.Process\" Status=\"Enlisted\" /><Orchestration FullName=\"Orders.Archive\" Status=\"Unenlisted\" />" +
                "<SendPort Name=\"Orders.Out\" Status=\"Stopped\" /><SendPort Name=\"Orders.Audit\" Status=\"Bound\" /></Application>" +
                "<Application Name=\"Other\"><Orchestration FullName=\"Other.Process\" Status=\"Enlisted\" /><SendPort Name=\"Other.Out\" Status=\"Stopped\" /></Application>" +
                "</ManagementDatabase>");

            OrchestrationHelper.StartAllOrchestrations("Orders");
            var database = XDocument.Load(file);
            // Both Orders orchestrations become Started whatever their prior state, and
            // Other.Process stays Enlisted.
            Assert.Equal("Started", Status(database, "Orchestration", "FullName", "Orders.Process"));
            Assert.Equal("Started", Status(database, "Orchestration", "FullName", "Orders.Archive"));
            Assert.Equal("Enlisted", Status(database, "Orchestration", "FullName", "Other.Process"));

            OrchestrationHelper.UnenlistOrchestration("Orders", "Orders.Archive");
            Assert.Equal("Unenlisted", Status(XDocument.Load(file), "Orchestration", "FullName", "Orders.Archive"));

            SendPortHelper.StartAllSendPorts("Orders");
            database = XDocument.Load(file);
            // Both Stopped and Bound ports move to Started; Other.Out is still Stopped.
            Assert.Equal("Started", Status(database, "SendPort", "Name", "Orders.Out"));
            Assert.Equal("Started", Status(database, "SendPort", "Name", "Orders.Audit"));
            Assert.Equal("Stopped", Status(database, "SendPort", "Name", "Other.Out"));

            SendPortHelper.StopAllSendPorts("Orders");
            Assert.Equal("Stopped", Status(XDocument.Load(file), "SendPort", "Name", "Orders.Audit"));

            // Orders.Out is Stopped after the previous step, and unenlisting turns it into Bound,
            // while Orders.Audit stays Stopped.
            SendPortHelper.UnenlistSendPort("Orders", "Orders.Out");
            database = XDocument.Load(file);
            Assert.Equal("Bound", Status(database, "SendPort", "Name", "Orders.Out"));
            Assert.Equal("Stopped", Status(database, "SendPort", "Name", "Orders.Audit"));
        }

        [Fact]
        public void TestEventsManager_records_and_finds_events_on_the_queue()
        {
            // The queue is kept in files and outlives a test run, so earlier events are cleared
            // first.
            TestEventsManager.CleanAll();
            Assert.False(TestEventsManager.IsEventNext("Started", false, 1));

            TestEventsManager.Record("Started", "first");
            TestEventsManager.Record("Finished", "second");
            // Only the head of the queue counts: Finished is second, so the result is false and
            // the removal flag takes nothing out; Started is the head, so it matches and is
            // removed, which leaves Finished as the head to be matched without removal.
            Assert.False(TestEventsManager.IsEventNext("Finished", true, 1));
            Assert.True(TestEventsManager.IsEventNext("Started", true, 1));
            Assert.True(TestEventsManager.IsEventNext("Finished", false, 1));

            // Finished is still found, so the one-argument form does not remove; only the call
            // passing true removes it, after which the lookup fails.
            Assert.True(TestEventsManager.EventIsInList("Finished"));
            Assert.False(TestEventsManager.EventIsInList("Missing"));
            Assert.True(TestEventsManager.EventIsInList("Finished", 1, false));
            Assert.True(TestEventsManager.EventIsInList("Finished", 1, true));
            Assert.False(TestEventsManager.EventIsInList("Finished"));

            // The event is recorded 500 ms after the search begins, so the 5-unit wait passes only
            // if the search also sees messages that arrive while it is running.
            var late = Task.Run(() => { Thread.Sleep(500); TestEventsManager.Record("LateEvent", "third"); });
            Assert.True(TestEventsManager.EventIsInList("LateEvent", 5));
            late.Wait();
            Assert.True(TestEventsManager.EventIsInListStartsWith("Late", 1, true));
            Assert.False(TestEventsManager.EventIsInList("LateEvent"));

            TestEventsManager.Record("Batch", "1");
            TestEventsManager.Record("Batch", "2");
            // With only two Batch events, asking for three fails and takes nothing out; both
            // events are still there for the next call, which matches and removes them.
            Assert.False(TestEventsManager.CheckForExpectedEventsInQueue("Batch", 3, true));
            Assert.True(TestEventsManager.CheckForExpectedEventsInQueue("Batch", 2, true));
            Assert.False(TestEventsManager.EventIsInList("Batch"));
        }

        [Fact]
        public void DirectoryHelper_cleans_files_and_waits_for_new_ones()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "sub"));
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(_folder, "sub", "b.txt"), "b");
            // a.txt and sub/b.txt give the helper files at two depths.
            Assert.False(DirectoryHelper.IsDirectoryEmpty(_folder));

            DirectoryHelper.CleanDirectory(_folder);
            // _folder still contains the sub folder, so an emptiness check counting folders would
            // fail here; only files count as content.
            Assert.True(DirectoryHelper.IsDirectoryEmpty(_folder));
            Assert.True(DirectoryHelper.IsDirectoryEmpty(Path.Combine(_folder, "sub")));
            // CleanDirectory removes files at every depth but keeps the folders themselves.
            Assert.True(Directory.Exists(Path.Combine(_folder, "sub")));
            Assert.False(DirectoryHelper.AreThereFilesInDirectory(_folder, 1));

            // The file is written 300 ms into a 5-unit wait, so the check has to keep polling
            // rather than look just once.
            var arrival = Task.Run(() => { Thread.Sleep(300); File.WriteAllText(Path.Combine(_folder, "c.txt"), "c"); });
            Assert.True(DirectoryHelper.AreThereFilesInDirectory(_folder, 5));
            arrival.Wait();
        }

        [Fact]
        public void FileHelper_reads_lines_from_either_end_and_waits_for_a_file()
        {
            var file = Path.Combine(_folder, "lines.txt");
            // The text ends with a newline, yet the expected last line is four and the count is 4,
            // so a trailing newline does not make an empty final line.
            File.WriteAllText(file, "one\ntwo\nthree\nfour\n");

            Assert.Equal("one", FileHelper.ReadFirstLineInFile(file));
            Assert.Equal("four", FileHelper.ReadLastLineInFile(file));
            // Lines are counted back from the end starting at 0: 0 is four, 1 is three.
            Assert.Equal("three", FileHelper.ReadLineNFromEndOfFile(file, 1));
            Assert.Equal("four", FileHelper.ReadLineNFromEndOfFile(file, 0));
            Assert.Equal(4, FileHelper.CountLinesInFile(file));
            Assert.True(FileHelper.DoesFileExist(file, 1));
            Assert.False(FileHelper.DoesFileExist(Path.Combine(_folder, "missing.txt"), 1));
        }
    }
}
