namespace SocketServer
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Listens for TCP clients, keeps every accepted socket in _listSocketClient, and reports
    /// connect, receive and disconnect through the three callback fields.
    /// </summary>
    public class XFBSoketServer
    {
        /// <summary>
        /// Per-client receive state passed as the async state to BeginReceive, so DataReceived
        /// knows which socket and buffer the data came in on.
        /// </summary>
        public class AsyncObject
        {
            public Byte[] Buffer;
            public System.Net.Sockets.Socket WorkingSocket;
            public readonly int BufferSize;
            public AsyncObject(Int32 bufferSize)
            {
                this.BufferSize = bufferSize;
                this.Buffer = new Byte[this.BufferSize];
            }
            /// <summary>
            /// ClearBuffer
            /// 데이터 공간 초기화
            /// </summary>
            public void ClearBuffer()
            {
                Array.Clear(this.Buffer, 0, this.BufferSize);
            }
        }
        public int _nPort = 5000;
        public Socket _socketMain = null;

        // 연결된 클라이언트들
        public List<Socket> _listSocketClient = new List<Socket>();
        public delegate void ConectedCallback(string szEndPoint);
        public ConectedCallback _conectedCallback = null;
        public delegate void RecivedCallback(string szData, ref Socket socket);
        public RecivedCallback _recivedCallback = null;
        public delegate void DisconectedCallback(string szEndPoint);
        public DisconectedCallback _disconectedCallback = null;

        /// <summary>
        /// Start
        /// 소켓 서버 시작
        /// </summary>
        /// <param name="szIpAddress">IP Address</param>
        /// <param name="nPort">Port Number</param>
        public void Start(string szIpAddress, int nPort)
        {
            try
            {
                // IP Address format 확인
                IPAddress ipAddress = IPAddress.Parse(szIpAddress);
                _nPort = nPort;

                // Server Socke 생성
                _socketMain = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Server EndPoint IP Address, Port number
                IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, _nPort);

                // Socket에 EndPoint 할당
                _socketMain.Bind(ipEndPoint);
                // 바인딩 된 socket 최대 연결 Client 수 지정.
                _socketMain.Listen(10);    // Max 10 watting queue

                // Accept 비동기 서버 Start.
                _socketMain.BeginAccept(new System.AsyncCallback(AcceptCallback), null);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Close()
        /// </summary>
        public void Close()
        {
            lock (_listSocketClient)
            {
                for (int i = 0; i < _listSocketClient.Count; i++)
                {
                    _listSocketClient[i].Close();
                    _listSocketClient[i].Dispose();
                    // Each slot is set to null after closing, and the list is then emptied by Clear.
                    _listSocketClient[i] = null;

                }
                _listSocketClient.Clear();
            }

            if (_socketMain != null)
            {
                _socketMain.Close();
                _socketMain.Dispose();
            }
        }

        /// <summary>
        /// Client로 부터의 연결 요청 비동기 처리 함수
        /// </summary>
        /// <param name="ar"></param>
        private void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // EndAccept returns a new socket for this client; _socketMain itself keeps
                // listening.
                Socket socket = _socketMain.EndAccept(ar);      // Socket생성은 여기서 만들어 진다.

                // Each read takes at most 1024 bytes, so a longer message arrives over several
                // DataReceived calls.
                AsyncObject obj = new AsyncObject(1024);
                obj.WorkingSocket = socket;

                // Client로부터 데이터를 기다리는 비동기식 소켓 메서드
                socket.BeginReceive(obj.Buffer, 0, obj.BufferSize, SocketFlags.None, new AsyncCallback(DataReceived), obj);

                // Client 접속 되엇다고 되엇다고 UI에 조포
                if (_conectedCallback != null)
                {
                    // The callback gets the client's remote endpoint as text, in address:port
                    // form.
                    _conectedCallback(socket.RemoteEndPoint.ToString());
                }

                // 접속된 클라이언트 명단에 추가
                lock (_listSocketClient)
                {
                    _listSocketClient.Add(socket);
                }

                // 다른 Client의 접속을 기다리는 Loop
                _socketMain.BeginAccept(new AsyncCallback(AcceptCallback), null);
            }
            catch (ObjectDisposedException)
            {
                // The listener is closed: no further accept.
            }
            catch (Exception e)
            {
                // Anything else, e.g. a connected callback that throws, still leaves the server
                // accepting.
                _socketMain.BeginAccept(new AsyncCallback(AcceptCallback), null);
            }
        }

        /// <summary>
        /// 연결된 소켓으로 부터 data 비동기 처리 함수
        /// </summary>
        /// <param name="ar"></param>
        private void DataReceived(IAsyncResult ar)
        {
            // This is the AsyncObject handed to BeginReceive for this client.
            AsyncObject obj = (AsyncObject)ar.AsyncState;

            try
            {
                Int32 nReceived = obj.WorkingSocket.EndReceive(ar);

                //Client가 연결을 끊으면.
                if (nReceived == 0)
                {
                    lock (_listSocketClient)
                    {
                        for (int i = 0; i < _listSocketClient.Count; i++)
                        {
                            if (_listSocketClient[i].RemoteEndPoint.Equals(obj.WorkingSocket.RemoteEndPoint))
                            {
                                if (_disconectedCallback != null)
                                {
                                    _disconectedCallback(_listSocketClient[i].RemoteEndPoint.ToString());
                                }

                                // 명단에서 삭제, 메모리 해제
                                _listSocketClient[i].Close();
                                _listSocketClient[i].Dispose();
                                _listSocketClient.RemoveAt(i);
                                break;
                            }
                        }
                    }

                    // Returning without a new BeginReceive ends the receive loop for this client.
                    return;
                }

                // Client로 부터 받은 data
                byte[] recvBuff = new byte[nReceived];

                // recvBuff 에 데이터 준비
                Array.Copy(obj.Buffer, 0, recvBuff, 0, nReceived);

                // Byte Array -> String 으로 Convert
                string szData = Encoding.UTF8.GetString(recvBuff, 0, nReceived);

                if (_recivedCallback != null)
                {
                    // The socket field is passed by ref, so a handler that assigns to it replaces
                    // the socket used for the next receive.
                    _recivedCallback(szData, ref obj.WorkingSocket);
                }

                // 다시 받을 준비
                if (obj.WorkingSocket.Connected)
                {
                    // The next receive reuses the same buffer, so the data must be copied out
                    // before this point, as recvBuff is above.
                    obj.WorkingSocket.BeginReceive(obj.Buffer, 0, obj.BufferSize, SocketFlags.None, new AsyncCallback(DataReceived), obj); ;
                }
            }
            catch (SocketException)
            {
                // A failed read, e.g. when the client resets, drops the client: it leaves the list
                // and is closed.
                lock (_listSocketClient)
                {
                    _listSocketClient.Remove(obj.WorkingSocket);
                }
                obj.WorkingSocket.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// 데이터 전송
        /// </summary>
        /// <param name="szMsg">보내고 싶은 Data</param>
        public void Send(string szMsg)
        {
            // UTF8로 인코드 -> Byte Array 타입
            byte[] sendbuff = Encoding.UTF8.GetBytes(szMsg);

            // The message is encoded once and the same bytes go to every connected client, one
            // after another.
            lock (_listSocketClient)
            {
                for (int i = 0; i < _listSocketClient.Count; i++)
                {
                    try
                    {
                        _listSocketClient[i].Send(sendbuff);
                    }
                    catch (SocketException)
                    {
                        // A client that has gone is skipped; the others still get the message.
                    }
                }
            }
        }
    }
}
