/*
 * Runs the console Uploader end to end against a TestServer, over REST or the SOAP endpoint.
 * Process swaps the console writers and restores them in finally, even when Uploader throws, then
 * returns the exit code with the captured stdout and stderr. The tests cover a successful upload
 * whose printed link downloads the original bytes, argument errors that give exit code 1, and
 * failures that surface as exceptions.
 */
using System;
using System.IO;
using System.Linq;
using VelneLio.ConsoleClient;
using Xunit;

namespace VelneLio.Tests.ConsoleClient
{
    public class UploaderTests
    {
        private static int Process(out string output, out string error, params string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            var outWriter = new StringWriter();
            var errorWriter = new StringWriter();
            Console.SetOut(outWriter);
            Console.SetError(errorWriter);
            try
            {
                return new Uploader().Process(args);
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                output = outWriter.ToString();
                error = errorWriter.ToString();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Process_UploadsAndPrintsTheLink(bool rest)
        {
            using (var server = new TestServer())
            {
                // REST uses the server base address plus -rest, while SOAP uses the .asmx URL. The
                // two recipients separated by "; " exercise list parsing.
                var args = new[] { server.FilePath, "-url:" + (rest ? server.Server.BaseAddress : server.SoapUrl), "-apikey:" + TestServer.Key,
                    "-apisecret:" + TestServer.Secret, "-to:a@b.de; c@d.com", "-subject:Hello" }.Concat(rest ? new[] { "-rest" } : new string[0]).ToArray();

                Assert.Equal(0, Process(out var output, out var error, args));

                Assert.Equal("", error);
                // Takes the text after the 15-character "Download link: " prefix from the single
                // line that starts with it.
                var link = output.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Single(l => l.StartsWith("Download link: ")).Substring(15);
                // Downloading through the link and comparing against the generated bytes shows the
                // whole file arrived.
                Assert.Equal(server.Content, server.Download(link));
                Assert.Contains("Valid until: ", output);
                Assert.Contains("Uploading... 100%", output);
            }
        }

        [Fact]
        public void Process_RefusesAnInvalidAddressOrAMissingUrlBeforeAnyRequest()
        {
            // Nothing listens on the port, so a request would throw instead of giving 1.
            string url = "-url:http://127.0.0.1:" + TestServer.FreePort() + "/x.asmx";
            Assert.Equal(1, Process(out _, out var error, "file.bin", url, "-to:a@b.de,nobody"));
            Assert.Contains("'nobody' is not valid", error);

            // A missing -url is reported together with the usage text.
            Assert.Equal(1, Process(out _, out error, "file.bin", "-rest"));
            Assert.Contains("-url", error);
            Assert.Contains("Usage:", error);

            Assert.Equal(1, Process(out _, out error, url));
            Assert.Contains("No file", error);
        }

        [Fact]
        public void Process_ThrowsForAMissingFileOrAWrongKey()
        {
            using (var server = new TestServer())
            {
                string url = "-url:" + server.Server.BaseAddress;
                // A missing file and a key or secret the server rejects do not become exit codes;
                // they reach the caller as exceptions.
                Assert.Throws<FileNotFoundException>(() => Process(out _, out _, server.FilePath + ".missing", url, "-rest"));

                var x = Assert.Throws<Exception>(() => Process(out _, out _, server.FilePath, url, "-rest", "-apikey:key", "-apisecret:wrong"));
                Assert.Contains("The API key or secret is wrong.", x.Message);
            }
        }
    }
}
