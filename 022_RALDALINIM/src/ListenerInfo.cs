/*
 * Carries the endpoint, backlog and SSL protocol settings handed to a SocketListener.
 */
using System.Net;
using System.Security.Authentication;

namespace RALDALIN.IM
{
    public class ListenerInfo
    {
        public IPEndPoint EndPoint { set; get; }

        public int BackLog { set; get; }
        public SslProtocols Security{ set; get; }
    }
}
