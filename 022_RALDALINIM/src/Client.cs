/*
 * Provides a TCP client that creates a keep-alive IPv4 socket once, connects it to the endpoint
 * held by a ListenerInfo, sends UTF-8 text and reads any bytes already buffered. Receive and close
 * use the socket without a null check, so start must run first.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace RALDALIN.IM
{
   public class Client
    {
        private ListenerInfo Info;
       
        private System.Net.Sockets.Socket socket;
        
        public Client(ListenerInfo info)
        {
            Info = info;
        }

        public void start()
        {
            if (socket == null)
            {
                socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            }
            // Connect runs only when the socket is not connected, so repeated start calls reuse
            // the same socket.
            if (!socket.Connected)
            {
                socket.Connect(Info.EndPoint);
            }
        }

        public void send(string data)
        {
            // Null or empty text, or a send before start, is skipped without error.
            if (socket != null && data != null && !data.Equals(""))
            {
                byte[] d = Encoding.UTF8.GetBytes(data);
                socket.Send(d);
            }
        }

        public string Receive()
        {
            string S = "";
            byte[] B = null;
            // Only bytes already buffered are read, so this returns an empty string at once when
            // nothing has arrived.
            int l = socket.Available;
            if (l > 0)
            {
                B= new byte[l];
                int r = socket.Receive(B);
                S = Encoding.UTF8.GetString(B, 0, r);
            }
            return S;
        } 

        public void close()
        {
            this.socket.Shutdown(SocketShutdown.Both);
            socket.Close();
            socket.Dispose();
        }
    }
}
