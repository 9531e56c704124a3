/*
 * Wraps a SocketListener given at construction; Start only forwards to the listener's Start and
 * returns its result, true once the accept thread is running, false after an error.
 */
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;

namespace RALDALIN.IM
{
    public class TcpSocketServerBase
    {
        #region properties

        public SocketListener Listener { private set; get; }

        #endregion

        #region constructer
        public TcpSocketServerBase(SocketListener listener)
        {
            Listener = listener;
        }

        #endregion



        #region method

        public bool Start()
        {
            return Listener.Start();
        }

        #endregion
    }
}
