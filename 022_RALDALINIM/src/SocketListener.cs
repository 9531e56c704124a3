/*
 * Runs a TCP server that answers text requests. Start binds and listens, then a background thread
 * accepts connections and starts one thread per client. Each client thread polls every 50 ms and
 * queues a thread-pool item that reads the waiting bytes as UTF-8, passes the text to
 * NewClientAccepted and sends its reply back. Bind, listen and polling failures go to the Error
 * event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace RALDALIN.IM
{
    public class SocketListener
    {
        #region properties
        public ListenerInfo Info { private set; get; }
        public IPEndPoint EndPoint
        {
            get { return Info.EndPoint; }
        }
        private System.Net.Sockets.Socket m_ListenSocket;
        /// <summary>
        /// Backlog passed to Listen; this many pending connections may queue before Accept takes
        /// them.
        /// </summary>
        private int m_ListenBackLog = 1000;
        #endregion
        #region event
        public event ErrorHandler Error;
        /// <summary>
        /// With no Error subscriber the exception is dropped.
        /// </summary>
        protected void OnError(Exception e)
        {
            if (Error != null)
                Error(this, e);
        }
        protected void OnError(string errorMessage)
        {
            OnError(new Exception(errorMessage));
        }

        public event NewClientAceeptResultHandler NewClientAccepted;
        /// <summary>
        /// Called after each poll that finds the connection open, even when nothing arrived. An
        /// empty read ends the item without raising the event, a null or empty reply is not sent,
        /// and any exception is swallowed.
        /// </summary>
        protected virtual void OnNewClientAccepted(System.Net.Sockets.Socket socket, object state)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                // Locking the socket keeps this read-and-reply apart from the closed-connection
                // check in receiveData and from other queued items for the same client.
                lock (socket)
                try
                {
                    string msg = Receive(socket);
                    if (string.IsNullOrEmpty(msg))
                        return;
                    if (NewClientAccepted != null)
                    {
                        string ret = NewClientAccepted(msg);
                        Send(socket, ret);
                    }
                }
                catch { }
            });
        }

        public event EventHandler Stopped;
        protected void OnStopped()
        {
            if (Stopped != null)
                Stopped(this, EventArgs.Empty);
        }

        #endregion

        #region constructer

        public SocketListener(ListenerInfo info)
        {
            Info = info;
        }

        #endregion
        public Dictionary<string, System.Net.Sockets.Socket> clients = new Dictionary<string, System.Net.Sockets.Socket>();

        #region method
        /// <summary>
        /// Bind or Listen failures raise Error and return false; on success the accept thread runs
        /// in the background.
        /// </summary>
        public bool Start()
        {
            m_ListenSocket = new System.Net.Sockets.Socket(Info.EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                m_ListenSocket.Bind(Info.EndPoint);
                m_ListenSocket.Listen(m_ListenBackLog);
                Thread thread = new Thread(listenClientConnect);
                thread.IsBackground = true;
                thread.Start(m_ListenSocket);
                return true;
            }
            catch (Exception e)
            {
                OnError(e);
                return false;
            }
        }

        private void listenClientConnect(object obj)
        {
            System.Net.Sockets.Socket serverSocket = (System.Net.Sockets.Socket)obj;
            while (true)
            {
                // Each connection gets its own receiveData thread; the one-second sleep means at
                // most one connection is accepted per second.
                System.Net.Sockets.Socket client = serverSocket.Accept();
                ParameterizedThreadStart pts = new ParameterizedThreadStart(receiveData);
                Thread recThread = new Thread(pts);
                recThread.Start(client);
                Thread.Sleep(1000);
            }
        }
        private void receiveData(object obj)
        {
            System.Net.Sockets.Socket socket = (System.Net.Sockets.Socket)obj;
            while (true)
            {
                try
                {
                    lock (socket)
                    if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                    {
                        socket.Close();
                        break;
                    }
                    OnNewClientAccepted(socket, socket.LingerState);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Shutdown can throw on an already closed or disposed socket; those are
                        // ignored so Close and the Error event still run.
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                    socket.Close();
                    OnError(ex);
                    break;
                }
                Thread.Sleep(50);
            }
        }

        private string Receive(System.Net.Sockets.Socket socket)
        {
            string msg = string.Empty;
            byte[] data = null;
            // Reads only what is already buffered, in one call: with 5 bytes available the buffer
            // is 5 long; with none, the empty string is returned.
            int count = socket.Available;
            if (count > 0)
            {
                data = new byte[count];
                int length = socket.Receive(data);
                msg = Encoding.UTF8.GetString(data, 0, length);
            }
            return msg;
        }

        private void Send(System.Net.Sockets.Socket socket, string data)
        {
            if (socket != null && !string.IsNullOrEmpty(data))
            {
                byte[] buffer = Encoding.UTF8.GetBytes(data);
                socket.Send(buffer);
            }
        }

        public void Stop()
        {

        }
        #endregion
    }
    public delegate void ErrorHandler(SocketListener listener, Exception e);
    public delegate void NewClientAcceptHandler(SocketListener listener, System.Net.Sockets.Socket client, object state);
    /// <summary>
    /// Takes the received text and returns the reply sent back to the client.
    /// </summary>
    public delegate string NewClientAceeptResultHandler(string info);
}
