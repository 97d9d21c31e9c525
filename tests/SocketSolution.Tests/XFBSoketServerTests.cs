using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using YSocket;
using SocketServer;

namespace SocketSolution.Tests
{
    public class XFBSoketServerTests
    {
        [Fact]
        public void ReportsConnectReceiveAndDisconnect()
        {
            var server = new XFBSoketServer();
            var connected = new BlockingCollection<string>();
            var received = new BlockingCollection<string>();
            var disconnected = new BlockingCollection<string>();
            server._conectedCallback = connected.Add;
            server._recivedCallback = (string data, ref Socket socket) => received.Add(data);
            server._disconectedCallback = disconnected.Add;
            server.Start(IPAddress.Loopback.ToString(), Yun통신규약.사용포트e);
            try
            {
                var tcp = new TcpClient { ReceiveTimeout = 5000 };
                tcp.Connect(IPAddress.Loopback, Yun통신규약.사용포트e);
                string clientEndPoint = tcp.Client.LocalEndPoint.ToString();
                Assert.Equal(clientEndPoint, YSocketTests.Next(connected));

                NetworkStream stream = tcp.GetStream();
                stream.Write(Encoding.UTF8.GetBytes("안녕"), 0, 6);
                Assert.Equal("안녕", YSocketTests.Next(received));

                server.Send("hello");
                var buffer = new byte[16];
                Assert.Equal("hello", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, 16)));

                tcp.Close();
                Assert.Equal(clientEndPoint, YSocketTests.Next(disconnected));
                // The callback fires just before the socket leaves the list.
                Assert.True(SpinWait.SpinUntil(() => server._listSocketClient.Count == 0, 5000));
            }
            finally
            {
                server.Close();
            }
        }
    }
}
