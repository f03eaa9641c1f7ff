using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tests.Shared
{
    internal static class StandIn
    {
        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port, and the listener is stopped again so the
            // caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs a stand-in's Main in this process with a free port as its first argument, and
        /// waits until it accepts connections.
        /// </summary>
        internal static async Task<int> StartAsync(Func<string[], Task> main, params string[] settings)
        {
            var port = FreePort();
            // Main runs on the thread pool, and its task is discarded.
            _ = Task.Run(() => main(settings.Prepend(port.ToString()).ToArray()));
            // Probes every 100 ms. After 50 failed attempts the filter no longer matches, so the
            // 51st SocketException escapes, after about five seconds.
            for (var i = 0; ; i++)
            {
                try
                {
                    using var probe = new TcpClient();
                    await probe.ConnectAsync(IPAddress.Loopback, port);
                    return port;
                }
                catch (SocketException) when (i < 50)
                {
                    await Task.Delay(100);
                }
            }
        }
    }
}
