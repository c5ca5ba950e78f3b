/*
 * Starts an HttpListener on a free loopback port and serves it from a background thread. That
 * thread passes each request to the supplied function and writes the returned string as a UTF-8
 * JSON body. Requests are handled one at a time, in the order they arrive. Dispose closes the
 * listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// Answers requests on 127.0.0.1 with the body the test's function returns for the request.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public LocalHttpServer(Func<HttpListenerRequest, string> answer)
        {
            // Binding port 0 lets the OS pick a free port, which is released before HttpListener
            // claims it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(() =>
            {
                // Once Close runs, GetContext throws and the catch returns, so IsListening is
                // checked only between requests.
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = _listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(answer(context.Request));
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception) { return; } // closed by Dispose, even mid-reply
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        public string BaseUrl { get; }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
