using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace kabala.tests
{
    /// <summary>
    /// A loopback HTTP server for the commons tests: each request goes to the handler given.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public Loopback(Action<HttpListenerContext> handler)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // Handler errors are swallowed so one failing request doesn't stop the loop.
                    // Close runs only if the handler returns normally.
                    try { handler(context); context.Response.Close(); } catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system pick a free port, and the probe is stopped so HttpListener
            // can bind it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
