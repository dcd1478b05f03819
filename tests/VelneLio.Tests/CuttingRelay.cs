/*
 * Gives tests a way to break exactly one TCP connection between client and server. The accept loop
 * numbers incoming connections, resets the chosen one and pipes each other one to the server port
 * in both directions.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace VelneLio.Tests
{
    /// <summary>
    /// Relays each loopback connection to a server port, but cuts one of them (counted from 1) at
    /// once, as a network failure would.
    /// </summary>
    public sealed class CuttingRelay : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public CuttingRelay(int serverPort, int cutConnection)
        {
            _listener.Start();
            Task.Run(async () =>
            {
                for (int n = 1; ; n++)
                {
                    var client = await _listener.AcceptTcpClientAsync();
                    if (n == cutConnection)
                    {
                        // Linger enabled with a zero timeout makes Close send a reset instead of a
                        // graceful shutdown, so the client sees an abrupt failure.
                        client.Client.LingerState = new LingerOption(true, 0);
                        client.Close();
                        continue;
                    }
                    var server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, serverPort);
                    _ = client.GetStream().CopyToAsync(server.GetStream());
                    // Both copies run unawaited; once the server-to-client copy ends, both sockets
                    // are closed.
                    _ = server.GetStream().CopyToAsync(client.GetStream()).ContinueWith(t => { client.Close(); server.Close(); });
                }
            });
        }

        public string BaseAddress => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";

        public void Dispose()
        {
            // Stopping the listener makes the pending accept fail, which ends the accept loop's
            // task.
            _listener.Stop();
        }
    }
}
