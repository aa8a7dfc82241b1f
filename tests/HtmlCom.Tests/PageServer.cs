/*
 * Runs an HttpListener on a background thread. Each request is answered from the path-to-page
 * dictionary as UTF-8 HTML, or with a 404 "not found" page. Dispose closes the listener, which
 * makes the blocked GetContext throw and ends the thread's loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HtmlCom.Tests
{
    /// <summary>Serves fixed pages by path on 127.0.0.1 at a free port, for the tests that fetch.</summary>
    public sealed class PageServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> pages;
        public string Root { get; }

        public PageServer(Dictionary<string, string> pages)
        {
            this.pages = pages;
            // HttpListener prefixes must end in "/", and tests append file names to Root.
            Root = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Root);
            listener.Start();
            // As a background thread, the server doesn't keep the test process alive while it
            // waits for a request.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A port that nothing listens on just now.</summary>
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port, which is then read back from
            // LocalEndpoint before the listener stops.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); } catch { return; }
                // Only the path is matched, so any query string is ignored and dictionary keys
                // must start with "/".
                bool found = pages.TryGetValue(c.Request.Url.AbsolutePath, out string page);
                byte[] data = Encoding.UTF8.GetBytes(found ? page : "not found");
                c.Response.StatusCode = found ? 200 : 404;
                c.Response.ContentType = "text/html; charset=utf-8";
                c.Response.OutputStream.Write(data, 0, data.Length);
                // Requests are served one at a time on this thread, and closing the response sends
                // it.
                c.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
