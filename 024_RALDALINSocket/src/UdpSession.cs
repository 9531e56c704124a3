/*
 * Records a connection id, its sender endpoint and its creation time, which serves as the
 * last-contact time.
 */
using System;
using System.Net;

namespace RALDALIN.Socket
{
    public class UdpSession
    {
        public EndPoint RemoteEndPoint;
        public string  connctionId = "";
        public DateTime LastOnline = DateTime.Now;
        public UdpSession()
        {
            
        }
    }
}
