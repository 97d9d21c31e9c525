/*
 * Builds client and server objects aimed at the first IPv4 address of this host and a given port,
 * each with the same protocol settings. Neither method opens a socket, so Start or Connect must
 * follow.
 */
using System.Net;

using YSocket.Util;

namespace YSocket.AsyncSocket
{
    /// <summary>
    /// 논블럭킹 소켓 생성기
    /// </summary>
    public class QualarexAsyncSocketFactory
    {

        public static QualarexAsyncServerSocket SetupServer(int port)
        {

            QualarexAsyncServerSocket server = new QualarexAsyncServerSocket();

            // GetLocalIPAddress throws when the host has no IPv4 address, so setup fails before
            // any socket exists.
            server.LocalSocketIpEndPoint = new IPEndPoint(QualarexNetAddresHelper.GetLocalIPAddress(), port);

            //통신설정
            server.Yun통신규약 = new Yun통신규약()
            {

                HeaderSize = 4,
                SocketBufferSize = 1024
            };

            return server;
        }

        public static QualarexAsyncClientSocket SetupClient(int port)
        {

            QualarexAsyncClientSocket client = new QualarexAsyncClientSocket();

            // The client targets this host's own address, so it reaches only a server on the same
            // machine.
            client.LocalSocketIpEndPoint = new IPEndPoint(QualarexNetAddresHelper.GetLocalIPAddress(), port);

            //통신설정
            client.Yun통신규약 = new Yun통신규약()
            {

                HeaderSize = 4,
                SocketBufferSize = 1024
            };

            return client;
        }

    }
}
