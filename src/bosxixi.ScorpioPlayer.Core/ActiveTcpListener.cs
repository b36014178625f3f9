using System.Net;
using System.Net.Sockets;

namespace bosxixi.ScorpioPlayer.Core
{
    /// <summary>
    /// A TcpListener that tells whether it is still listening.
    /// </summary>
    public class ActiveTcpListener : TcpListener
    {
        public ActiveTcpListener(IPAddress localaddr, int port) : base(localaddr, port)
        {
        }

        /// <summary>
        /// Active is protected in TcpListener; true only between Start and Stop.
        /// </summary>
        public bool IsActive => Active;
    }
}
