/*
 * Stand-in for the upload server, which is not part of this code: runs a LocalUploadServer until
 * killed. Start options:
 *   -port:<n>            the port on 127.0.0.1 to listen on (required)
 *   -apikey:<key>        the API key the REST client must send (default "key")
 *   -apisecret:<secret>  the API secret the REST client must send (default "secret")
 *   -storage:<folder>    where finished uploads go (default <temp>/VelneLio.UploadServer)
 *   -losepacket:<n>      lose packet number n once in this run, so that the client realigns
 */
using System;
using System.IO;
using System.Threading;

namespace VelneLio.UploadServer
{
    internal static class Program
    {
        private const string Usage = "Usage: mono VelneLio.UploadServer.exe -port:<n> [-apikey:<key>] [-apisecret:<secret>] " +
                                     "[-storage:<folder>] [-losepacket:<n>]\n" +
                                     "Listens on 127.0.0.1:<n> until killed; the API key and secret default to \"key\" and " +
                                     "\"secret\", the storage folder to <temp>/VelneLio.UploadServer; -losepacket:<n> loses " +
                                     "packet number n once.";

        private static int Main(string[] args)
        {
            int port = 0, losePacket = -1;
            string apiKey = "key", apiSecret = "secret", storage = Path.Combine(Path.GetTempPath(), "VelneLio.UploadServer");
            foreach (var arg in args)
            {
                var colon = arg.IndexOf(':');
                var name = colon < 0 ? arg : arg.Substring(0, colon).ToLowerInvariant();
                var value = colon < 0 ? "" : arg.Substring(colon + 1);
                var valid = name == "-apikey" || name == "-apisecret" || (name == "-storage" && value != "") ||
                            (name == "-port" && int.TryParse(value, out port) && port > 0 && port < 65536) ||
                            (name == "-losepacket" && int.TryParse(value, out losePacket) && losePacket >= 0);
                if (!valid)
                {
                    Console.Error.WriteLine("Bad option: " + arg + "\n" + Usage);
                    return 2;
                }
                apiKey = name == "-apikey" ? value : apiKey;
                apiSecret = name == "-apisecret" ? value : apiSecret;
                storage = name == "-storage" ? value : storage;
            }
            if (port == 0)
            {
                Console.Error.WriteLine("The option -port:<n> is required.\n" + Usage);
                return 2;
            }
            using (var server = new LocalUploadServer(port, apiKey, apiSecret, storage, losePacket))
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
