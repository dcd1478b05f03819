/*
 * Drives both upload clients against a TestServer: the REST client when the theory argument is
 * true, the SOAP client when it is false. Each test checks that the downloaded result equals the
 * server's Content. Synchronous tests read TransferFile's return value, while asynchronous ones go
 * through WaitForCompletion, which hooks TransferFileCompleted before starting and waits for one
 * event. Progress and log events are gathered into lists by handlers attached before the transfer.
 * The expected values (four progress reports, "of 4" in log lines) agree with the log line
 * asserting a total of four packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VelneLio.ApplicationResources;
using VelneLio.ClientLib;
using VelneLio.ClientLib.Implementations;
using VelneLio.ClientLib.Properties;
using Xunit;

namespace VelneLio.Tests.ClientLib
{
    public class ClientTests
    {
        /// <summary>
        /// The cast gives both branches of the conditional their common base type; true selects the
        /// REST client.
        /// </summary>
        private static VelneLioClientBase Client(bool rest) => rest ? (VelneLioClientBase)new VelneLioRestClientFast() : new VelneLioSoapClient();

        /// <summary>
        /// Returns the arguments of the first TransferFileCompleted event, or fails the test if
        /// none arrive within 30 seconds.
        /// </summary>
        private static TransferFileCompletedEventArgs WaitForCompletion(VelneLioClientBase client, Action start)
        {
            TransferFileCompletedEventArgs completed = null;
            using (var done = new ManualResetEventSlim())
            {
                // The handler is attached before start runs, so a transfer that finishes at once
                // is not missed. It stores the arguments before calling Set, so they are in place
                // when Wait returns.
                client.TransferFileCompleted += (s, e) => { completed = e; done.Set(); };
                start();
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            return completed;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TransferFile_UploadsEveryChunkAndReturnsTheLink(bool rest)
        {
            using (var server = new TestServer())
            {
                var client = Client(rest);
                var progress = new List<int>();
                var log = new List<string>();
                client.TransferFileProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                client.WantLog += (s, e) => log.Add(e.Text);

                var result = client.TransferFile(server.Information(rest));

                Assert.Equal(VelneLioResult.TransferResult.SuccessfullyUploaded, result.Result);
                Assert.Equal(server.Content, server.Download(result.DownloadUrl));
                Assert.False(string.IsNullOrEmpty(result.UploadUniqueID));
                Assert.True(result.DownloadUrlValidUntil > DateTime.Now);
                // Exactly these four values in this order are required, so a missing, repeated or
                // fifth report fails here.
                Assert.Equal(new[] { 25, 50, 75, 100 }, progress);
                // Only both ends of the log line are checked, since the text between them holds
                // values this test does not pin.
                Assert.Contains(log, l => l.StartsWith("About to transfer file 'upload.bin'") && l.EndsWith("total number of packets = 4."));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TransferFile_SendsALostPacketAgain(bool rest)
        {
            using (var server = new TestServer(losePacketNumber: 1))
            {
                var client = Client(rest);
                var log = new List<string>();
                client.WantLog += (s, e) => log.Add(e.Text);

                var result = client.TransferFile(server.Information(rest));

                Assert.Equal(server.Content, server.Download(result.DownloadUrl));
                // Besides intact content, one log line must end with the mismatch naming packets 2
                // and 1, the trace of the client realigning after packet 1 was lost.
                Assert.Contains(log, l => l.EndsWith("packet number 2 of 4, but wanted packet number 1."));
            }
        }

        [Fact]
        public void TransferFile_Rest_SendsAChunkAgainAfterTheConnectionIsCut()
        {
            using (var server = new TestServer())
            using (var relay = new CuttingRelay(new Uri(server.Server.BaseAddress).Port, cutConnection: 2))
            {
                // Only the REST base URI is pointed at the relay, which forwards to the server's
                // port, so this test covers the REST client alone.
                var information = server.Information(true);
                information.ServerRestBaseUri = relay.BaseAddress;
                var client = new VelneLioRestClientFast();
                var log = new List<string>();
                client.WantLog += (s, e) => log.Add(e.Text);

                var result = client.TransferFile(information);

                Assert.Equal(server.Content, server.Download(result.DownloadUrl));
                // The log must report a caught HttpRequestException for packet 0, yet the download
                // still matches, so that chunk reached the server after the cut.
                Assert.Contains(log, l => l.StartsWith("Caught HttpRequestException during transfer chunk with 1000 bytes, packet number 0 of 4."));
            }
        }

        [Fact]
        public void TransferFile_Rest_WrongKeyThrowsWithTheServersText()
        {
            using (var server = new TestServer())
            {
                var information = server.Information(true);
                information.ApiSecret = "wrong";
                // Assert.Throws matches the exact type, so a subclass of Exception would fail
                // here. The message must start with the 401 status and carry the server's text.
                var x = Assert.Throws<Exception>(() => new VelneLioRestClientFast().TransferFile(information));
                Assert.Contains("The API key or secret is wrong.", x.Message);
                Assert.StartsWith("StatusCode: 401", x.Message);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TransferFile_MissingFileThrowsBeforeAnyRequest(bool rest)
        {
            // Nothing listens on this port, so a request would fail with another exception.
            var information = new VelneLioInformation
            {
                ClientFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin"),
                ServerRestBaseUri = "http://127.0.0.1:" + TestServer.FreePort() + "/",
                ServerWebServiceUri = new Uri("http://127.0.0.1:" + TestServer.FreePort() + "/x.asmx")
            };
            // Only the exact FileNotFoundException type shows that the file check came before any
            // request.
            Assert.Throws<FileNotFoundException>(() => Client(rest).TransferFile(information));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TransferFileAsynchronously_ReportsProgressAndCompletion(bool rest)
        {
            using (var server = new TestServer())
            {
                var client = Client(rest);
                var state = new object();
                var progress = new List<int>();
                // Events may be raised on other threads, hence the lock, and the UserState filter
                // counts only this transfer's reports.
                client.TransferFileProgressChanged += (s, e) => { lock (progress) if (e.UserState == state) progress.Add(e.ProgressPercentage); };

                var completed = WaitForCompletion(client, () => client.TransferFileAsynchronously(server.Information(rest), state));

                Assert.Null(completed.Error);
                Assert.False(completed.Cancelled);
                Assert.Same(state, completed.UserState);
                Assert.Equal(server.Content, server.Download(completed.Result.DownloadUrl));
                // The test does not assume every progress report has arrived when completion
                // fires. It spins up to 5 seconds for the fourth report, then compares sorted
                // values because reports from different threads may come out of order.
                Assert.True(SpinWait.SpinUntil(() => { lock (progress) return progress.Count == 4; }, 5000));
                lock (progress) Assert.Equal(new[] { 25, 50, 75, 100 }, progress.OrderBy(p => p));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelAsynchronous_EndsARunningTransferAsCanceled(bool rest)
        {
            using (var server = new TestServer())
            {
                var client = Client(rest);
                var state = "upload";
                int chunks = 0;
                client.WantLog += (s, e) =>
                {
                    // Interlocked.Increment makes only the first chunk log line trigger the
                    // cancel, even if log events arrive on several threads. The count ending at 1
                    // shows that no further chunk was started.
                    if (e.Text.StartsWith("About to transfer chunk") && Interlocked.Increment(ref chunks) == 1)
                    {
                        client.CancelAsynchronous(state);
                    }
                };

                var completed = WaitForCompletion(client, () => client.TransferFileAsynchronously(server.Information(rest), state));

                Assert.True(completed.Cancelled);
                Assert.Null(completed.Error);
                Assert.Equal(1, chunks);
                // Reading Result of a canceled transfer must throw InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => completed.Result);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TransferFileAsynchronously_RefusesAUserStateInUse(bool rest)
        {
            using (var server = new TestServer())
            using (var gate = new ManualResetEventSlim())
            {
                var client = Client(rest);
                // Each log event blocks until the gate opens, holding the first transfer while its
                // user state "same" is still in use.
                client.WantLog += (s, e) => gate.Wait(TimeSpan.FromSeconds(30));

                var completed = WaitForCompletion(client, () =>
                {
                    client.TransferFileAsynchronously(server.Information(rest), "same");
                    var x = Assert.Throws<ArgumentException>(() => client.TransferFileAsynchronously(server.Information(rest), "same"));
                    // StartsWith leaves room for any text the exception adds after the resource
                    // message.
                    Assert.StartsWith(AppResInformation.ReplacePlaceholders(Resources.Str_VelneLioClient_TransferFileAsync_UserStateMustBeUnique), x.Message);
                    // Opening the gate lets the first transfer go on, and its completion is the
                    // one awaited.
                    gate.Set();
                });

                Assert.Null(completed.Error);
                Assert.Equal(server.Content, server.Download(completed.Result.DownloadUrl));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TransferFileAsynchronously_HandsAFailureToTheCompletion(bool rest)
        {
            using (var server = new TestServer())
            {
                var client = Client(rest);
                // Appending ".missing" names a file that does not exist, so the failure comes from
                // the client's file access.
                var completed = WaitForCompletion(client, () => client.TransferFileAsynchronously(server.Information(rest, server.FilePath + ".missing")));

                Assert.IsType<FileNotFoundException>(completed.Error);
                Assert.False(completed.Cancelled);
                // The error is carried in the event rather than thrown by the call, and reading
                // Result rethrows it wrapped in TargetInvocationException.
                Assert.Throws<System.Reflection.TargetInvocationException>(() => completed.Result);
            }
        }
    }
}
