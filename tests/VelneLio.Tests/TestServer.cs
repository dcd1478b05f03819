/*
 * Sets up one upload round trip for a test. It creates a temporary folder with a 3,500-byte file
 * from a fixed seed and starts a LocalUploadServer on a free port with fixed credentials. It also
 * offers helpers that build client settings for REST or SOAP and download a result link. Dispose
 * disposes the server before deleting the folder, which also holds the server's storage.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VelneLio.ClientLib;
using VelneLio.UploadServer;

namespace VelneLio.Tests
{
    /// <summary>
    /// Hosts the upload server stand-in on a free loopback port, with a file to upload, for one test.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public const string Key = "key", Secret = "secret";

        public readonly LocalUploadServer Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "vl-" + Guid.NewGuid());
        public readonly byte[] Content = new byte[3500];

        public TestServer(int losePacketNumber = -1)
        {
            // The fixed seed gives the same content on every run, so a failure repeats the same
            // way.
            new Random(7).NextBytes(Content);
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(FilePath, Content);
            Server = new LocalUploadServer(FreePort(), Key, Secret, Path.Combine(Folder, "server"), losePacketNumber);
            Server.Start();
        }

        public string FilePath => Path.Combine(Folder, "upload.bin");

        public string SoapUrl => Server.BaseAddress + "WindowsClientCommunication.asmx";

        /// <summary>
        /// Binds port 0 so the system assigns an unused port, reads it, and releases it for the
        /// server to bind.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The 1000-byte chunk size is smaller than the 3,500-byte file, so an upload takes several
        /// chunks. Exactly one of the two server URIs is set, chosen by rest.
        /// </summary>
        public VelneLioInformation Information(bool rest, string filePath = null) => new VelneLioInformation
        {
            ClientFilePath = filePath ?? FilePath,
            ChunkSizeBytes = 1000,
            Culture = new CultureInfo("en-US"),
            ServerRestBaseUri = rest ? Server.BaseAddress : null,
            ServerWebServiceUri = rest ? null : new Uri(SoapUrl),
            ApiKey = Key,
            ApiSecret = Secret
        };

        public byte[] Download(string url)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
