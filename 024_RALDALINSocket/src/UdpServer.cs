/*
 * Receives JSON datagrams on a UDP port, tracks senders as sessions keyed by connection id, and
 * raises events for new, received and timed-out connections. Start binds the socket and begins a
 * receive loop that reuses one SocketAsyncEventArgs. ReceiveCompleted parses each datagram,
 * records every id in its f field, hands messages with content to OnReceive, then calls
 * BeginReceive again. A timer removes sessions whose last contact is older than offTimeSenconds.
 * sendMsg sends JSON to the endpoint last seen for an id.
 */
using RALDALIN.Socket.Message;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RALDALIN.Socket
{
    public delegate void ReceiveDelegate(Message.Message msg, EndPoint rmoteEndPoint);
    public delegate void NewConntion(Message.Message msg, EndPoint rmoteEndPoint);
    public delegate void offLineConn(string connId);
    public class UdpServer
    {
        public event ReceiveDelegate OnReceive;
        public event NewConntion OnNewConntion;
        public event offLineConn OnOffLineConn;

        /// <summary>
        /// 监听端口
        /// </summary>
        private int _port = 9527;

        /// <summary>
        /// socket实例
        /// </summary>
        private System.Net.Sockets.Socket _socket;

        /// <summary>
        /// 消息缓冲区大小
        /// </summary>
        private int _messageBufferSize = 3072000;


        /// <summary>
        /// Static, so every UdpServer instance shares the same sessions; Stop replaces the
        /// dictionary with an empty one.
        /// </summary>
        private static ConcurrentDictionary<string, UdpSession> dic = new ConcurrentDictionary<string, UdpSession>();

        /// <summary>
        /// With 15 seconds and the 5-second timer, a silent session is removed between 15 and about
        /// 20 seconds after its last datagram.
        /// </summary>
        public int offTimeSenconds = 15;//离线判断时间



        /// <summary>
        /// 开始监听
        /// </summary>
        public void Start(int port)
        {
            _port = port;

            //实例化Udp对象
            _socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            //端口可重用
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            //绑定
            _socket.Bind(new IPEndPoint(IPAddress.Any, _port));

            //不允许分段UDP报 
            _socket.DontFragment = true;

            //事件参数
            var e = new SocketAsyncEventArgs();
            // Placeholder of the socket's address family; each completed ReceiveFromAsync
            // overwrites it with the sender's address.
            e.RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // This single buffer is reused for every receive; only the first BytesTransferred
            // bytes belong to the current datagram.
            e.SetBuffer(new byte[_messageBufferSize], 0, _messageBufferSize);
            e.Completed += ReceiveCompleted;

            //开始异步接受数据
            BeginReceive(e);
            // The offline check starts only after the receive loop is running.
            CheckOnLine();
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            // Once _socket is null, BeginReceive returns without re-arming, which ends the receive
            // loop.
            _socket.Close();
            _socket = null;
            dic = new ConcurrentDictionary<string, UdpSession>();

        }

        private void BeginReceive(SocketAsyncEventArgs e)
        {
            //开始异步接受数据
            var socket = _socket;
            if (socket == null)
                return;
            try
            {
                // A false return means the receive finished synchronously and Completed will not
                // fire, so the handler is queued manually; queuing avoids deep recursion when many
                // receives complete synchronously in a row.
                if (!socket.ReceiveFromAsync(e))
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        ReceiveCompleted(this, e);
                    });
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
        private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                // Empty or failed receives are skipped, but the loop still continues below.
                if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
                {

                    // Malformed JSON makes ParseFormJson return null, so the datagram is ignored.
                    var dataModel = System.Text.Encoding.UTF8.GetString(e.Buffer, 0, e.BytesTransferred).ParseFormJson<Message.Message>();
                    //检查消息和来源是否存在
                    if (dataModel != null && !string.IsNullOrEmpty(dataModel.f))
                    {
                        //添加链接dic 
                        AddConntionDic(dataModel, e.RemoteEndPoint);
                        //业务消息直接抛出
                        if (!string.IsNullOrEmpty(dataModel.ctx))
                        {
                            // A datagram without content only refreshes the session and is not
                            // passed to OnReceive.
                            Received(dataModel, e.RemoteEndPoint);
                        }
                    }
                }
            }
            catch { }


            //继续接受数据
            BeginReceive(e);
        }

        private void AddConntionDic(Message.Message msg, EndPoint RemoteEndPoint)
        {
            // The f field can carry several ids separated by '|'; for example, "a|b" registers
            // both ids with the same endpoint.
            foreach (string connId in msg.f.Split('|'))
            {
                // This fires for unknown ids and for ids whose session has timed out. It runs
                // synchronously on the receive thread, unlike the NewConntion method, which
                // queues.
                if (!dic.ContainsKey(connId) || isConntionTimeOut(connId)) {
                    if (OnNewConntion != null)
                        OnNewConntion(new Message.Message { f=connId,t=msg.t,tp=msg.tp }, RemoteEndPoint);
                }

                // Each datagram replaces the session with a fresh one whose LastOnline is now,
                // which is what keeps a connection alive.
                setDic(connId, RemoteEndPoint);
            }

               
        }

        private void setDic(string connId, EndPoint RemoteEndPoint) {
            lock (this)
            {
                dic[connId] = new UdpSession() { connctionId=connId,RemoteEndPoint= RemoteEndPoint };
            }


        }


        /// <summary>
        /// Each send uses its own SocketAsyncEventArgs, which OnCompleted releases when the
        /// asynchronous send finishes.
        /// </summary>
        public void sendMsg(Message.Message msg, UdpSession target)
        {
            byte[] sendBytes = new byte[1024000];
            sendBytes = System.Text.Encoding.UTF8.GetBytes(msg.GetJsonByObj());
            var e = new SocketAsyncEventArgs();
            e.RemoteEndPoint = target.RemoteEndPoint;
            e.Completed += OnCompleted;
            e.SetBuffer(sendBytes, 0, sendBytes.Length);
            _socket.SendToAsync(e);
        }
        /// <summary>
        /// Unknown ids are ignored silently; a timed-out id is removed and reported offline instead
        /// of being sent to.
        /// </summary>
        public void sendMsg(Message.Message msg, string connId)
        {
           
            if (!dic.ContainsKey(connId))
            {
                return;
            }
            UdpSession target = dic[connId];
            if (isConntionTimeOut(connId))
            {
                offLineConn(connId);
                return;
            }
            sendMsg(msg, target);
            
        }


        private void OnCompleted(Object sender, SocketAsyncEventArgs e)
        {
            e.Completed -= OnCompleted;
            e.Dispose();
        }


        /// <summary>
        /// Handlers run on the thread pool, so OnReceive calls for different datagrams may overlap.
        /// </summary>
        public void Received(Message.Message msg, EndPoint rmoteEndPoint)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (OnReceive != null)
                    OnReceive(msg, rmoteEndPoint);
             });
        }

        public void NewConntion(Message.Message msg, EndPoint rmoteEndPoint)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (OnNewConntion != null)
                    OnNewConntion(msg, rmoteEndPoint);
       
            });
        }

        /// <summary>
        /// For example, a session last seen at 10:00:00 with offTimeSenconds of 15 counts as timed
        /// out after 10:00:15.
        /// </summary>
        public bool isConntionTimeOut(string connId)
        {
            UdpSession udpSession = dic[connId];
            if (udpSession == null)
                return true;
            if (udpSession.LastOnline.AddSeconds(offTimeSenconds) < DateTime.Now)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public void CheckOnLine()
        {
            // The first check runs after 500 ms and then every 5000 ms; keeping the reference in
            // _timer stops it from being collected.
            _timer = new Timer(_ =>
            {
                try
                {
                    // ConcurrentDictionary allows entries to be removed while it is being
                    // enumerated, so offLineConn can run inside this loop.
                    foreach (KeyValuePair<string,UdpSession> one in dic.Where(x => x.Value.LastOnline.AddSeconds(offTimeSenconds) < DateTime.Now)) {
                        offLineConn(one.Key);
                    }
                }catch(Exception ex) {
                    SocketLog.Error("检测离线错误：", ex);
                }
            }, null, 500, 5000);

           
        }
        private System.Threading.Timer _timer;

        /// <summary>
        /// Removal is immediate, while OnOffLineConn is raised later on the thread pool, even when
        /// the id was not present.
        /// </summary>
        public void offLineConn(string connId) {
            UdpSession udp;
            dic.TryRemove(connId,out udp);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (OnOffLineConn != null)
                    OnOffLineConn(connId);

            });

        }
    }
}
