using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The tests share one process's state (the App_Data settings folder, the shops' settings caches,
// the database factories), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RALDALIN.Tests
{
    /// <summary>
    /// Loopback HTTP server for the client tests: records each request and answers from a queue.
    /// </summary>
    sealed class Loopback : IDisposable
    {
        public class Request { public string Method, Path, Query, Body; public System.Collections.Specialized.NameValueCollection Headers; }

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Answers are used in the order they are queued, one per request.
        /// </summary>
        readonly Queue<KeyValuePair<int, string>> answers = new Queue<KeyValuePair<int, string>>();
        readonly List<Request> requests = new List<Request>();
        public readonly string Url;

        /// <summary>
        /// Each body is queued as a 200 answer before the listener starts, so the first request
        /// always finds it.
        /// </summary>
        public Loopback(params string[] bodies)
        {
            foreach (var body in bodies) Answer(200, body);
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // It runs as a background thread so it cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A loopback TCP port that is free now.</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port. After Stop, another process may take it
            // before it is used.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public Loopback Answer(int status, string body)
        {
            // The lock on answers also guards requests.
            lock (answers) answers.Enqueue(new KeyValuePair<int, string>(status, body));
            return this;
        }

        /// <summary>
        /// A copy is returned, so callers can enumerate it while the server thread keeps adding.
        /// </summary>
        public List<Request> Requests { get { lock (answers) return new List<Request>(requests); } }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and that ends the thread.
                try { ctx = listener.GetContext(); } catch { return; }
                var r = ctx.Request;
                string body;
                // The body is read before the lock is taken, so a slow upload does not block the
                // other members.
                using (var reader = new StreamReader(r.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                KeyValuePair<int, string> answer;
                lock (answers)
                {
                    requests.Add(new Request { Method = r.HttpMethod, Path = r.Url.AbsolutePath, Query = r.Url.Query.TrimStart('?'), Body = body, Headers = r.Headers });
                    // Once the queue is empty, each request gets a 404 with an empty body.
                    answer = answers.Count > 0 ? answers.Dequeue() : new KeyValuePair<int, string>(404, "");
                }
                var bytes = Encoding.UTF8.GetBytes(answer.Value);
                ctx.Response.StatusCode = answer.Key;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// The url-encoded fields of a request, from its query and its body.
        /// </summary>
        public static Dictionary<string, string> Fields(Request r)
        {
            var fields = new Dictionary<string, string>();
            // Query and body are merged, so on a duplicate key the body's value wins.
            foreach (var part in (r.Query + "&" + r.Body).Split('&'))
            {
                // This skips the empty parts left by an empty query, an empty body or "&&".
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                // A part without '=' becomes a key with an empty value.
                string key = eq < 0 ? part : part.Substring(0, eq), value = eq < 0 ? "" : part.Substring(eq + 1);
                // '+' is turned into a space before unescaping, so an encoded plus survives:
                // "a+b%2Bc" gives "a b+c".
                fields[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return fields;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
