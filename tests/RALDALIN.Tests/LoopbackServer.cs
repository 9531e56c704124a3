using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace RALDALIN.Tests
{
    /// <summary>
    /// Loopback HttpListener standing in for the platform's server: records each request and
    /// answers it with the (status, body) the test's reply function gives.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        internal sealed class Hit
        {
            public string Method, Path, Query, ContentType, Body;
            public NameValueCollection Headers;
        }

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The reply function runs on the server thread, after the hit is recorded.
        /// </summary>
        private readonly Func<Hit, Tuple<int, string>> reply;
        public readonly List<Hit> Hits = new List<Hit>();
        public string BaseUrl { get; private set; }

        public LoopbackServer(Func<Hit, Tuple<int, string>> reply)
        {
            this.reply = reply;
            // The port is only free at the moment of the probe.
            int port = Loopback.FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end in '/'. BaseUrl has none, so tests append paths that
            // start with '/'.
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static Tuple<int, string> Answer(int status, string body)
        {
            return Tuple.Create(status, body);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                var req = ctx.Request;
                // Unlike Loopback, Query keeps its leading '?'.
                var hit = new Hit { Method = req.HttpMethod, Path = req.Url.AbsolutePath, Query = req.Url.Query, ContentType = req.ContentType, Headers = req.Headers };
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) hit.Body = reader.ReadToEnd();
                // Hits is filled under its own lock, so readers on the test thread should take the
                // same lock.
                lock (Hits) Hits.Add(hit);
                var answer = reply(hit);
                // A null body from the reply function is sent as an empty body.
                var bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? "");
                ctx.Response.StatusCode = answer.Item1;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
