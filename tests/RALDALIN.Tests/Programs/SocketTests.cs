using System;
using System.Net;
using System.Threading;
using RALDALIN.IM;
using Xunit;

namespace RALDALIN.Tests.Programs
{
    using Msg = RALDALIN.Socket.Message.Message;

    public class SocketTests
    {
        /// <summary>
        /// Binds to port 0 to get an OS-chosen port, which is released on dispose. It could be
        /// taken again before the test uses it.
        /// </summary>
        static int FreePort(System.Net.Sockets.SocketType kind, System.Net.Sockets.ProtocolType type)
        {
            using (var s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, kind, type))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void TcpListenerAnswersWhatClientSends()
        {
            string got = null;
            var info = new ListenerInfo { EndPoint = new IPEndPoint(IPAddress.Loopback, FreePort(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp)) };
            var server = new TcpSocketServerBase(new SocketListener(info));
            // The handler's return value is the reply sent back to the client.
            server.Listener.NewClientAccepted += msg => { got = msg; return "ack:" + msg; };
            Assert.True(server.Start());

            var client = new RALDALIN.IM.Client(info);
            client.start();
            client.send("{\"shopId\":\"42\",\"msgType\":\"order\"}");
            string reply = "";
            // Polls Receive up to 50 times, 100 ms apart, about 5 seconds in all; "" means nothing
            // has arrived yet.
            for (int i = 0; i < 50 && reply == ""; i++) { Thread.Sleep(100); reply = client.Receive(); }
            client.close();

            Assert.Equal("{\"shopId\":\"42\",\"msgType\":\"order\"}", got);
            Assert.Equal("ack:" + got, reply);
        }

        [Fact]
        public void TcpListenerReportsBusyPortThroughError()
        {
            // The listening socket holds the port for the whole block, so the second Start must
            // fail.
            using (var busy = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
            {
                busy.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                busy.Listen(1);
                var listener = new SocketListener(new ListenerInfo { EndPoint = (IPEndPoint)busy.LocalEndPoint });
                Exception error = null;
                listener.Error += (l, e) => error = e;
                // Start returns false and reports the SocketException through Error rather than
                // throwing.
                Assert.False(listener.Start());
                Assert.IsType<System.Net.Sockets.SocketException>(error);
            }
        }

        [Fact]
        public void UdpClientRegistersAndMessagesArriveBothWays()
        {
            int port = FreePort(System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            var server = new RALDALIN.Socket.UdpServer();
            var joined = new ManualResetEventSlim();
            var atServer = new ManualResetEventSlim();
            var atClient = new ManualResetEventSlim();
            Msg serverGot = null, clientGot = null;
            // Registration is recognised by the sender name in f.
            server.OnNewConntion += (m, ep) => { if (m.f == "shop-7") joined.Set(); };
            server.OnReceive += (m, ep) => { serverGot = m; atServer.Set(); };
            server.Start(port);

            var client = new RALDALIN.Socket.UdpClient("127.0.0.1", port);
            // Messages without ctx are ignored, so only a real reply sets the event.
            client.OnReceive += (m, s) => { if (m != null && m.ctx != null) { clientGot = m; atClient.Set(); } };
            try
            {
                client.Start("shop-7");
                // The test waits for registration, because the server addresses the client by its
                // registered name.
                Assert.True(joined.Wait(5000));

                // 4000 'x' plus "-end" is 4004 characters; comparing the whole text shows nothing
                // was cut off or reordered.
                string body = new string('x', 4000) + "-end";
                client.sendMsg(new Msg { f = "shop-7", t = "server", tp = "order", ctx = body });
                Assert.True(atServer.Wait(5000));
                Assert.Equal(body, serverGot.ctx);
                Assert.Equal("order", serverGot.tp);

                // The second argument is the name the client registered with.
                server.sendMsg(new Msg { f = "server", t = "shop-7", tp = "orderRecived", ctx = "done" }, "shop-7");
                Assert.True(atClient.Wait(5000));
                Assert.Equal("orderRecived", clientGot.tp);
                Assert.Equal("done", clientGot.ctx);
            }
            finally
            {
                // Both are stopped in finally, so their ports are freed even when an assertion
                // fails.
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void UdpMessagesKeepChineseTextBothWays()
        {
            int port = FreePort(System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            var server = new RALDALIN.Socket.UdpServer();
            var joined = new ManualResetEventSlim();
            var atServer = new ManualResetEventSlim();
            var atClient = new ManualResetEventSlim();
            Msg serverGot = null, clientGot = null;
            server.OnNewConntion += (m, ep) => { if (m.f == "shop-8") joined.Set(); };
            server.OnReceive += (m, ep) => { serverGot = m; atServer.Set(); };
            server.Start(port);

            var client = new RALDALIN.Socket.UdpClient("127.0.0.1", port);
            client.OnReceive += (m, s) => { if (m != null && m.ctx != null) { clientGot = m; atClient.Set(); } };
            try
            {
                client.Start("shop-8");
                Assert.True(joined.Wait(5000));

                // The multi-byte characters must arrive intact in both directions.
                client.sendMsg(new Msg { f = "shop-8", t = "server", tp = "order", ctx = "订单SO-1已付款" });
                Assert.True(atServer.Wait(5000));
                Assert.Equal("订单SO-1已付款", serverGot.ctx);

                server.sendMsg(new Msg { f = "server", t = "shop-8", tp = "orderRecived", ctx = "已收到" }, "shop-8");
                Assert.True(atClient.Wait(5000));
                Assert.Equal("已收到", clientGot.ctx);
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }
    }
}
