/*
 * Tests XFBSoketServer through real TcpClient connections on loopback. The server's three
 * callbacks feed BlockingCollections, and YSocketTests.Next takes from them with a timeout, so a
 * missing callback fails the assert instead of hanging. Both tests use port 사용포트e, and each closes
 * its server in finally so the port is free for the other.
 */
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
                // A second server on a port already bound fails with SocketException from Start.
                Assert.Throws<SocketException>(() => new XFBSoketServer().Start(IPAddress.Loopback.ToString(), Yun통신규약.사용포트e));

                var tcp = new TcpClient { ReceiveTimeout = 5000 };
                tcp.Connect(IPAddress.Loopback, Yun통신규약.사용포트e);
                // The connected callback reports the accepted socket's remote end, which is this
                // client's local end.
                string clientEndPoint = tcp.Client.LocalEndPoint.ToString();
                Assert.Equal(clientEndPoint, YSocketTests.Next(connected));

                NetworkStream stream = tcp.GetStream();
                // The 6 bytes are two Hangul syllables of three UTF-8 bytes each, so the server
                // must decode the whole string.
                stream.Write(Encoding.UTF8.GetBytes("안녕"), 0, 6);
                Assert.Equal("안녕", YSocketTests.Next(received));

                server.Send("hello");
                var buffer = new byte[16];
                // Read returns how many bytes arrived; decoding only that count turns the 5 bytes
                // of "hello" into the string rather than 16 characters.
                Assert.Equal("hello", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, 16)));

                tcp.Close();
                // Closing the client ends the server's read, which raises the disconnected
                // callback with the same end point.
                Assert.Equal(clientEndPoint, YSocketTests.Next(disconnected));
                // The callback fires just before the socket leaves the list.
                Assert.True(SpinWait.SpinUntil(() => server._listSocketClient.Count == 0, 5000));
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void KeepsAcceptingAndSendingWhenAClientFails()
        {
            var server = new XFBSoketServer();
            var connected = new BlockingCollection<string>();
            var stopped = new BlockingCollection<string>();
            // Interlocked keeps the count exact if connected callbacks run on different threads,
            // so only the first connection throws.
            int calls = 0;
            server._conectedCallback = endPoint =>
            {
                connected.Add(endPoint);
                if (Interlocked.Increment(ref calls) == 1) throw new System.InvalidOperationException();
            };
            // A handler that throws ends the reading of that client.
            server._recivedCallback = (string data, ref Socket socket) =>
            {
                stopped.Add(data);
                throw new System.InvalidOperationException();
            };
            server.Start(IPAddress.Loopback.ToString(), Yun통신규약.사용포트e);
            try
            {
                var clients = new TcpClient[4];
                for (int i = 0; i < clients.Length; i++)
                {
                    clients[i] = new TcpClient { ReceiveTimeout = 5000 };
                    clients[i].Connect(IPAddress.Loopback, Yun통신규약.사용포트e);
                    // Every client, including the one whose callback throws, is reported before
                    // the next connects.
                    Assert.NotNull(YSocketTests.Next(connected));
                }
                // clients[0] threw in the connected callback and is not listed.
                Assert.True(SpinWait.SpinUntil(() => server._listSocketClient.Count == 3, 5000));
                // One byte makes clients[1]'s receive handler run and throw.
                clients[1].GetStream().Write(new byte[] { 1 }, 0, 1);
                Assert.NotNull(YSocketTests.Next(stopped));
                foreach (TcpClient reset in new[] { clients[1], clients[2] })
                {
                    // Zero linger makes Close reset the connection instead of shutting it down
                    // gracefully, so the server's work on these sockets fails rather than ending
                    // cleanly.
                    reset.Client.LingerState = new LingerOption(true, 0);
                    reset.Close();
                }
                // clients[2] was still read and leaves the list; clients[1] stays, and sending to it fails.
                Assert.True(SpinWait.SpinUntil(() => server._listSocketClient.Count == 2, 5000));

                // With clients[1] still listed but reset, this shows Send still reaches clients[3]
                // when sending to another client fails.
                server.Send("hello");
                var buffer = new byte[16];
                Assert.Equal("hello", Encoding.UTF8.GetString(buffer, 0, clients[3].GetStream().Read(buffer, 0, 16)));
            }
            finally
            {
                server.Close();
            }
        }
    }
}
