/*
 * Serves a fixed body over HTTP on the loopback address so that tests can download from a real
 * URL. The constructor finds a free port, registers it as the listener prefix and starts one
 * asynchronous accept. Each accept hands the body to `Serve`. `Serve` starts the next accept
 * before answering, so the chain of accepts continues until `Dispose` closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Serves one body on 127.0.0.1 at a free port for as long as it is not disposed.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string Url { get; private set; }

        public LocalServer(byte[] body, string path)
        {
            // Binding to port 0 lets the operating system pick an unused port; the probe is
            // stopped at once so `HttpListener` can claim that port number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/" + path;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The body travels as the async state, so `Serve` reads it back from
            // `result.AsyncState` instead of from a field.
            listener.BeginGetContext(Serve, body);
        }

        private void Serve(IAsyncResult result)
        {
            try
            {
                var context = listener.EndGetContext(result);
                // Re-arming before writing lets another request be accepted while this one is
                // answered; once the listener is closed, `EndGetContext` throws and the empty
                // catch ends the chain quietly.
                listener.BeginGetContext(Serve, result.AsyncState);
                var body = (byte[])result.AsyncState;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        public LocalServer(string body, string path) : this(Encoding.UTF8.GetBytes(body), path) { }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
