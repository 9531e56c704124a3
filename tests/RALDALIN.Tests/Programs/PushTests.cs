using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using RALDALIN.Msg.Push;
using Xunit;

namespace RALDALIN.Tests.Programs
{
    public class PushTests
    {
        /// <summary>A webhook on this machine: answers each request with the given status and keeps what it got.</summary>
        sealed class Hook : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public string Url, Method, ContentType, Body;
            public Hook(int status)
            {
                // Ports are tried from 18700 upward in case one is taken, and the error is
                // rethrown once past 18800.
                for (int port = 18700; ; port++)
                {
                    try
                    {
                        Url = "http://127.0.0.1:" + port + "/robot/send/";
                        // This clears the prefix left by a failed attempt before the next one is
                        // added.
                        listener.Prefixes.Clear();
                        listener.Prefixes.Add(Url);
                        listener.Start();
                        break;
                    }
                    catch (HttpListenerException) { if (port > 18800) throw; }
                }
                // Exactly one request is served; a second request would get no answer.
                Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    Method = ctx.Request.HttpMethod;
                    ContentType = ctx.Request.ContentType;
                    // The fields are set before the response is written, so they are filled by the
                    // time send returns.
                    using (var r = new StreamReader(ctx.Request.InputStream)) Body = r.ReadToEnd();
                    ctx.Response.StatusCode = status;
                    // Only the status varies; the body is fixed.
                    using (var w = new StreamWriter(ctx.Response.OutputStream)) w.Write("{\"errcode\":0}");
                });
            }
            public void Dispose() { listener.Close(); }
        }

        [Theory]
        [InlineData("DingTalk")]
        [InlineData("QiyeWeixin")]
        public void WebhookGetsTextAsJsonPost(string kind)
        {
            using (var hook = new Hook(200))
            {
                if (kind == "DingTalk") new DingTalkWebHook().send("订单同步失败: 3", hook.Url);
                else new QiyeWeixinWebHook().send("订单同步失败: 3", hook.Url);

                Assert.Equal("POST", hook.Method);
                Assert.StartsWith("application/json", hook.ContentType);
                // The message goes as a JSON text object, with the Chinese content unescaped.
                Assert.Equal("{\"text\":{\"content\":\"订单同步失败: 3\"}}", hook.Body);
            }
        }

        [Fact]
        public void FailedPushReturnsEmptyAndReportsError()
        {
            using (var hook = new Hook(500))
            {
                WebException reported = null;
                var hc = new PushHttpClient(hook.Url) { Verb = PushHttpVerb.POST, IsJSON = true, JSONData = new { text = new { content = "x" } } };
                // A failed request goes to writeLogDg as a WebException, and GetString returns ""
                // instead of throwing.
                hc.writeLogDg = ex => reported = ex;
                Assert.Equal("", hc.GetString());
                // The reported exception carries the 500 response.
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)reported.Response).StatusCode);
            }
        }
    }
}
