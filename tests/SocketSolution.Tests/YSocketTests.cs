/*
 * Tests the YSocket asynchronous server and client built by QualarexAsyncSocketFactory, and the
 * message and address helpers. Their ActSysMessage and ActReceiveMessage events feed
 * BlockingCollections, and Next takes from them with a timeout so that an absent message becomes
 * null. StartedServer and ConnectedClient each consume the first system message, so later reads
 * see only what follows. Each socket test uses its own port from Yun통신규약, so a server one test
 * leaves open does not collide with another's.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using YSocket;
using YSocket.AsyncSocket;
using YSocket.Util;

namespace SocketSolution.Tests
{
    public class YSocketTests
    {
        /// <summary>The next message, or null when none comes within the wait.</summary>
        internal static string Next(BlockingCollection<string> messages, int milliseconds = 5000)
        {
            // On timeout TryTake leaves message at its default, null, so the bool it returns is
            // not needed.
            messages.TryTake(out string message, milliseconds);
            return message;
        }

        /// <summary>
        /// Runs the socket callbacks posted to it, as a window's context does, and keeps what they throw:
        /// a plain program would die of it.
        /// </summary>
        class FaultRecordingContext : SynchronizationContext
        {
            public readonly BlockingCollection<string> Faults = new BlockingCollection<string>();

            /// <summary>
            /// Callbacks run on pool threads, not on the poster's thread, so a slow callback cannot
            /// block the socket code that posts it.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // A callback that posts again through SynchronizationContext.Current comes
                    // back to this context, so its faults are recorded too.
                    SetSynchronizationContext(this);
                    // Without the catch, an exception on a pool thread would end the test process.
                    try { callback(state); }
                    catch (System.Exception e) { Faults.Add(e.Message); }
                });
            }
        }

        static QualarexAsyncServerSocket StartedServer(int port, BlockingCollection<string> serverSys, BlockingCollection<string> received)
        {
            QualarexAsyncServerSocket server = QualarexAsyncSocketFactory.SetupServer(port);
            server.ActSysMessage += serverSys.Add;
            server.ActReceiveMessage += received.Add;
            // Start returns a task of bool; Result blocks until the server reports whether it
            // started.
            Assert.True(server.Start().Result);
            Assert.Equal("서버시작", Next(serverSys));
            return server;
        }

        static QualarexAsyncClientSocket ConnectedClient(int port, BlockingCollection<string> clientSys)
        {
            QualarexAsyncClientSocket client = QualarexAsyncSocketFactory.SetupClient(port);
            client.ActSysMessage += clientSys.Add;
            // Connect returns at once, so the connected message is awaited before the client is
            // used.
            client.Connect();
            Assert.Equal("접속됨", Next(clientSys));
            return client;
        }

        [Fact]
        public void ServerReceivesWhatTheClientSends()
        {
            var received = new BlockingCollection<string>();
            StartedServer(Yun통신규약.사용포트b, new BlockingCollection<string>(), received);
            QualarexAsyncClientSocket client = ConnectedClient(Yun통신규약.사용포트b, new BlockingCollection<string>());

            // Mixing Hangul and ASCII checks that multibyte text survives the round trip.
            client.ActSendMessage("안녕 hello");
            Assert.Equal("안녕 hello", Next(received));
        }

        [Fact]
        public void ClientCloseStopsSending()
        {
            var received = new BlockingCollection<string>();
            QualarexAsyncServerSocket server = StartedServer(Yun통신규약.사용포트c, new BlockingCollection<string>(), received);
            QualarexAsyncClientSocket client = ConnectedClient(Yun통신규약.사용포트c, new BlockingCollection<string>());

            client.ActSendMessage("first");
            Assert.Equal("first", Next(received));
            client.Close();
            client.ActSendMessage("second");
            // A short wait is enough here, because the assert expects nothing to arrive.
            Assert.Null(Next(received, 500));

            // The server closes its side of a client that has closed its own.
            using (var tcp = new TcpClient { ReceiveTimeout = 5000 })
            {
                tcp.Connect(server.LocalSocketIpEndPoint);
                // Shutting down only the send side makes the server read end of stream; a Read of
                // 0 shows the server then closed its side.
                tcp.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, tcp.GetStream().Read(new byte[1], 0, 1));
            }
        }

        [Fact]
        public void ServerCloseDropsClientsAndFreesThePort()
        {
            var context = new FaultRecordingContext();
            // Installed before the sockets are created, so callbacks they post through the current
            // context land in FaultRecordingContext.
            SynchronizationContext.SetSynchronizationContext(context);
            var serverSys = new BlockingCollection<string>();
            var received = new BlockingCollection<string>();
            QualarexAsyncServerSocket server = StartedServer(Yun통신규약.사용포트d, serverSys, received);
            var clientSys = new BlockingCollection<string>();
            QualarexAsyncClientSocket client = ConnectedClient(Yun통신규약.사용포트d, clientSys);
            using (var tcp = new TcpClient { ReceiveTimeout = 5000 })
            {
                tcp.Connect(server.LocalSocketIpEndPoint);
                NetworkStream stream = tcp.GetStream();
                stream.Write(Encoding.UTF8.GetBytes("x"), 0, 1);
                Assert.Equal("x", Next(received));

                server.Close();
                Assert.Equal("서버종료", Next(serverSys));
                // Read returning 0 means the server ended the connection.
                Assert.Equal(0, stream.Read(new byte[16], 0, 16));
            }
            // A client that still sends is told of the failure.
            string failure = null;
            // The first send after the peer closes can still succeed locally, so the send is
            // retried up to five times, waiting 300 ms each time.
            for (int i = 0; i < 5 && failure == null; i++)
            {
                client.ActSendMessage("late");
                failure = Next(clientSys, 300);
            }
            Assert.NotNull(failure);

            // A new server starting on the same port shows that Close released it.
            QualarexAsyncServerSocket again = QualarexAsyncSocketFactory.SetupServer(Yun통신규약.사용포트d);
            Assert.True(again.Start().Result);
            again.Close();
            // The failed accepts and reads of the closed sockets end their loops quietly.
            Assert.Null(Next(context.Faults, 300));
        }

        [Fact]
        public void StartAndConnectRefuseWithoutEndPointProtocolOrServer()
        {
            QualarexAsyncServerSocket noEndPoint = QualarexAsyncSocketFactory.SetupServer(Yun통신규약.사용포트a);
            noEndPoint.LocalSocketIpEndPoint = null;
            QualarexAsyncServerSocket noProtocol = QualarexAsyncSocketFactory.SetupServer(Yun통신규약.사용포트a);
            noProtocol.Yun통신규약 = null;
            // A missing end point or protocol makes Start return false rather than throw.
            Assert.False(noEndPoint.Start().Result);
            Assert.False(noProtocol.Start().Result);

            QualarexAsyncClientSocket clientNoEndPoint = QualarexAsyncSocketFactory.SetupClient(Yun통신규약.사용포트a);
            clientNoEndPoint.LocalSocketIpEndPoint = null;
            QualarexAsyncClientSocket clientNoProtocol = QualarexAsyncSocketFactory.SetupClient(Yun통신규약.사용포트a);
            clientNoProtocol.Yun통신규약 = null;
            // Connect reports such a missing setting synchronously as false.
            Assert.False(clientNoEndPoint.Connect());
            Assert.False(clientNoProtocol.Connect());

            // Nothing listens on 사용포트a in the tests.
            var clientSys = new BlockingCollection<string>();
            QualarexAsyncClientSocket noServer = QualarexAsyncSocketFactory.SetupClient(Yun통신규약.사용포트a);
            noServer.ActSysMessage += clientSys.Add;
            noServer.Connect();
            // An unanswered connect is reported as this exact system message rather than as an
            // exception.
            Assert.Equal("'n1'  '접속'   '실패' 했습니다.", Next(clientSys));
        }

        [Fact]
        public void StateMessagesHaveTheirExactText()
        {
            // The expected texts pin Get상태Msg's format exactly, spacing included, with the state,
            // a subject and an optional second argument.
            Assert.Equal("서버 은/는 '시작' 되었습니다.", QualarexSocketMsg.Get상태Msg(Yun구동상태.시작, "서버"));
            Assert.Equal("'n1'  '접속'   '실패' 했습니다.", QualarexSocketMsg.Get상태Msg(Yun구동상태.실패, "n1", "접속"));
        }

        [Fact]
        public void LocalAddressIsTheSameIPv4InBothForms()
        {
            IPAddress address = QualarexNetAddresHelper.GetLocalIPAddress();
            // The address must be IPv4, and its string form must be what GetLocalIPAddressString
            // returns.
            Assert.Equal(AddressFamily.InterNetwork, address.AddressFamily);
            Assert.Equal(address.ToString(), QualarexNetAddresHelper.GetLocalIPAddressString());
        }
    }
}
