/*
 * Shared base for the client and server sockets, holding the end point, the active socket,
 * protocol settings, a name and the message callbacks. CheckSocketStart gates each start: both
 * settings must be set, and only then does the subclass name itself.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace YSocket.AsyncSocket
{
    [Serializable]
    public abstract class QualarexAsyncCommon
    {


        public IPEndPoint LocalSocketIpEndPoint { get; set; }

        public Socket LocalSocket { get; set; }

        public Yun통신규약 Yun통신규약 { get; set; }

        public string Nm { get; set; }

        public Action<string> ActSysMessage;
        public Action<string> ActSendMessage;
        public Action<byte[]> ActSendData;
        public Action<byte[]> ActReceiveData;
        public Action<string> ActReceiveMessage;

        /// <summary>
        /// Static, so one lock object is shared by all instances of both socket kinds.
        /// </summary>
        protected static readonly object _lock = new object();

        public abstract void MkNm();

        public virtual bool CheckSocketStart()
        {

            if (this.LocalSocketIpEndPoint == null) return false;
            else if (this.Yun통신규약 == null) return false;

            // MkNm runs only after both checks pass, because the server's name reads the end
            // point.
            this.MkNm();

            return true;

        }

        public Socket GetTcpSocket()
        {
            // Always IPv4 TCP, matching the IPv4 address the factory picks.
            return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

    }
}
