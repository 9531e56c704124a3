/*
 * Resolves the server host to an IPv4 endpoint, then exchanges UTF-8 JSON messages with it over
 * UDP. Start stores the user id, begins a ping loop that sends a "ping" message with that id, and
 * arms an asynchronous receive loop. The receive loop reuses one SocketAsyncEventArgs and raises
 * OnReceive with each parsed Message. Each send uses a fresh SocketAsyncEventArgs that is disposed
 * when the send completes. Stop disposes the ping timer created by Start and then closes the
 * socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RALDALIN.Socket.Message;

namespace RALDALIN.Socket
{
    /// <summary>
    /// 客户端用于与服务器交换信息的类， 使用UDP协议
    /// </summary>
    public class UdpClient
    {
        private int serverPort;
        private System.Net.Sockets.Socket _socket;
        private IPEndPoint ipep;
        private Timer _timer;


        /// <summary>
        /// Handlers get the parsed message and this client as sender.
        /// </summary>
        public delegate void dgReiveMsg(Message.Message msg, Object sender);

        /// <summary>
        /// 接受到服务器消息的回调事件
        /// </summary>
        public event dgReiveMsg OnReceive;

        /// <summary>
        /// 服务器ip地址
        /// </summary>
        private string serverAddress = "";

        /// <summary>
        /// 用于接受的缓存大小
        /// </summary>
        private int bufferSize = 1024000;

        /// <summary>
        /// 在socket服务器注册的用户Id
        /// </summary>
        public string userId = "-1";

        /// <summary>
        /// 创建一个客户端， 用于与socket服务器通信，客户端通过这个来初始化
        /// </summary>
        public UdpClient(string serverAddress, int serverPort, int localPort)
        {
            this.serverAddress = serverAddress;
            this.serverPort = serverPort;

            //获取服务器IP地址
            IPAddress[] address = Dns.GetHostAddresses(this.serverAddress);
            // The socket is IPv4, so the first resolved IPv4 address is used.
            ipep = new IPEndPoint(Array.Find(address, a => a.AddressFamily == AddressFamily.InterNetwork), this.serverPort);//对服务器口
            _socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // With 0 the socket is not bound here, so the OS picks a local port when the first
            // send goes out.
            if (localPort > 0)
            {
                _socket.Bind(new IPEndPoint(IPAddress.Any, localPort));//允许对任何Ip的端口收发消息
            }
        }

        public UdpClient(string serverAddress, int serverPort)
            : this(serverAddress, serverPort, 0)
        {

        }


        /// <summary>
        /// 这个客户端启动，会自动想服务器发送注册请求，对于客户端而言，这个函数必须调用
        /// </summary>
        public void Start(string userId)
        {
            this.userId = userId;
            // Pinging before the first ReceiveFromAsync gives a socket without a local port one
            // through the first send, so the receive has a bound socket to listen on.
            ping();
            // ReceiveFromAsync needs a RemoteEndPoint, and Any:0 accepts datagrams from any
            // sender, not only the server.
            var recE = new SocketAsyncEventArgs { RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0) };

            recE.SetBuffer(new byte[bufferSize], 0, bufferSize);
            recE.Completed += ReceiveCompleted;


            BeginReceive(recE);
        }

        /// <summary>
        /// 该客户端结束，调用这个函数会关闭该客户端的通信，在此之前，该客户端发送过得包的回应（如果丢包发的应答包）可以发送过去
        /// </summary>
        public void Stop()
        { 
            StopPing();
            _socket.Close();
        }
        private void ReceiveCompleted(Object sender, SocketAsyncEventArgs e)
        {
          
            // Empty or failed receives skip parsing and OnReceive, but the loop is still re-armed
            // below.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                string s = Encoding.UTF8.GetString(e.Buffer, 0, e.BytesTransferred);

                //使用对应的回调事件，将信息回调到UI中
                if (OnReceive != null)
                {
                    //解析为相应的消息类型
                    OnReceive(Tool.ParseFormJson<Message.Message>(s), this);
                }
            }

            // Once the socket is closed, pending receives end this way and the loop stops
            // re-arming.
            if (e.SocketError == SocketError.OperationAborted)
            {
                return;
            }

            BeginReceive(e);
        }

        /// <summary>
        /// 异步等待消息（递归调用）
        /// </summary>
        private void BeginReceive(SocketAsyncEventArgs e)
        {
            //等待消息，此后只要有消息来，就调用 ReceiveCompleted
            if (!_socket.ReceiveFromAsync(e))
            {
                // When ReceiveFromAsync completes synchronously, Completed is not raised, so the
                // handler is queued on the thread pool to keep the loop going without nesting
                // calls on this stack.
                ThreadPool.QueueUserWorkItem(_ =>
                                                 {
                                                     ReceiveCompleted(_socket, e);
                                                 });
            }

        }

        private void OnCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Unhooking and disposing here means each send's args object lives only until its send
            // finishes.
            e.Completed -= OnCompleted;
            e.Dispose();
        }

        /// <summary>
        /// 使用Udp发送一个消息,发送成功与否，不保证
        /// </summary>
        /// <param name="msg">想发送的消息体</param>
        /// <param name="ipep">目标IP</param>
        public void sendMsg(Message.Message msg, IPEndPoint ipep)
        {
            byte[] packet = new byte[bufferSize];
            packet = Encoding.UTF8.GetBytes(Tool.GetJsonByObj(msg));
            var e = new SocketAsyncEventArgs
            {
                RemoteEndPoint = ipep
            };
            e.Completed += OnCompleted;
            e.SetBuffer(packet, 0, packet.Length);

            _socket.SendToAsync(e);
        }

        /// <summary>
        /// 使用Udp发送一个消息,发送成功与否，不保证
        /// </summary>
        /// <param name="msg">想发送的消息体</param>
        public void sendMsg(Message.Message msg)
        {
            // Sends to the server endpoint resolved in the constructor.
            sendMsg(msg, ipep);
        }

        private void ping()
        {
            pingData();
            // With the immediate call above, pings go out at 0 ms, 500 ms, 1500 ms, 2500 ms and so
            // on, until Stop disposes the timer.
            _timer = new Timer(state => {  pingData(); }, null, 500, 1000);
        }

        private void pingData()
        {
            var m = new Message.Message()
                {
                    f = userId,
                    tp = MessageType.ping.ToString()
                };
            sendMsg(m, ipep);
        }

        private void StopPing()
        {
            _timer.Dispose();
        }
      
    }
}
