/*
 * Connects a TCP client socket asynchronously to the configured end point and sends UTF-8 text
 * through it. Connect checks the settings, subscribes SendMessage2 to ActSendMessage and starts
 * ConnectAsync. On success the completion handler stores the connected socket, which the send
 * paths and Close then read. Callers send by invoking ActSendMessage, which runs SendMessage2: it
 * awaits a Begin/EndSend call wrapped in a task and reports a SocketException through
 * ActSysMessage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using YSocket.Util;

namespace YSocket.AsyncSocket
{
    /// <summary>
    /// 논블록킹 Client Soket 
    /// </summary>
    public class QualarexAsyncClientSocket: QualarexAsyncCommon
    {

        /// <summary>
        /// Sets the fixed name used in the failure message; CheckSocketStart calls it before any
        /// socket is created.
        /// </summary>
        public override void MkNm()
        {
            this.Nm = "n1";
        }

        /// <summary>
        /// Declared here as well as in the base class, so only code holding a reference typed as
        /// this client class reaches the field that SendMessage2 is subscribed to.
        /// </summary>
        public Action<string> ActSendMessage;
        
        private void SendEventSetup()
        {

            this.ActSendMessage -= SendMessage2;
            this.ActSendMessage += SendMessage2;
        }
       
        /// <summary>
        /// Returns false without creating a socket when the end point or protocol is unset.
        /// Otherwise it returns ConnectAsync's result: false means the connect finished
        /// synchronously, and then 접속완료 is called here.
        /// </summary>
        public bool Connect()
        {

            if (!this.CheckSocketStart())
            {
                return false;
            }

            // SendMessage2 is handed on once, however often Connect is called.
            this.SendEventSetup();
            this.LocalSocket = this.GetTcpSocket();
            SocketAsyncEventArgs connectArgs = new SocketAsyncEventArgs();
            connectArgs.Completed += 접속완료;
            connectArgs.RemoteEndPoint = this.LocalSocketIpEndPoint;
            // ConnectAsync returns true when the connect is still pending, and Completed then
            // raises 접속완료 on another thread.
            bool pending = this.LocalSocket.ConnectAsync(connectArgs);
            if (!pending) this.접속완료(this.LocalSocket, connectArgs);
            return pending;
        }

        Socket ConnectedSocket { get; set; }

        private void 접속완료(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                // With 실패 and the action 접속 this yields "'n1'  '접속'   '실패' 했습니다.".
                this.ActSysMessage?.Invoke(QualarexSocketMsg.Get상태Msg(Yun구동상태.실패, this.Nm, "접속"));
                return;
            }
            // ConnectSocket is the socket now connected to the remote end; SendMessage,
            // SendMessage2 and Close use this property, not LocalSocket.
            this.ConnectedSocket = e.ConnectSocket;
            this.ActSysMessage?.Invoke("접속됨");
            e.AcceptSocket = null;
        }

        private void SendMessage(string args)
        {

            // _lock is static in the base class, so this wait is shared with every client and
            // server object.
            lock (_lock)
            {
                if (this.ConnectedSocket != null)
                {
                    if (this.ConnectedSocket.Connected)
                    {

                        SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();
                        sendArgs.SetBuffer(new byte[1024], 0, 1024);
                        sendArgs.Completed += 전송완료;
                        this.ConnectedSocket.SendAsync(sendArgs);
                    }

                }
            }

        }

        /// <summary>
        /// Order is Shutdown, Disconnect, then Close, and only for a socket that still reports
        /// Connected.
        /// </summary>
        internal void Close()
        {
            if (this.ConnectedSocket != null)
            {
                if (this.ConnectedSocket.Connected)
                {
                    // Shutdown first signals the peer that both directions are done, then
                    // Disconnect(false) ends the connection without keeping the socket for reuse,
                    // and Close releases the handle.
                    this.ConnectedSocket.Shutdown(SocketShutdown.Both);
                    this.ConnectedSocket.Disconnect(false);
                    this.ConnectedSocket.Close();
                }

            }
        }

        /// <summary>
        /// async void so it can be a plain Action&lt;string&gt; target; exceptions other than
        /// SocketException are not caught here and are raised on the context that was current when
        /// it started.
        /// </summary>
        private async void SendMessage2(string args)
        {

            // Returns quietly before any connect has succeeded or once the socket reports it is no
            // longer connected.
            if (this.ConnectedSocket != null)
            {
                if (this.ConnectedSocket.Connected)
                {
                    try
                    {
                        await this.SendData(this.ConnectedSocket, args);
                    }
                    catch (SocketException e)
                    {
                        // A failed send, e.g. after the server has closed, is reported, not thrown.
                        this.ActSysMessage?.Invoke(e.Message);
                    }
                }

            }
        }

        private Task<int> SendData(Socket socket, string args)
        {
            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>(socket);
            // The whole string is sent as UTF-8 with no header added, e.g. "hi" becomes 2 bytes.
            byte[] data = Encoding.UTF8.GetBytes(args);
            socket.BeginSend(data, 0, data.Length, SocketFlags.None, ar =>
            {
                try
                {
                    Socket innerSocket = ar.AsyncState as Socket;
                    // EndSend returns the number of bytes sent, which becomes the task result; any
                    // exception faults the task instead, and the await in SendMessage2 rethrows
                    // it.
                    int result = innerSocket.EndSend(ar);
                    tcs.SetResult(result);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }

            }, socket);
            return tcs.Task;
        }

        /// <summary>
        /// Disposes the args once the send completes, so each send needs a new
        /// SocketAsyncEventArgs, as SendMessage creates.
        /// </summary>
        private void 전송완료(object sender, SocketAsyncEventArgs e)
        {
            int count = e.BytesTransferred;
            IList<ArraySegment<byte>> bufs = e.BufferList;
            byte[] buffer = e.Buffer;
            e.DisconnectReuseSocket = true;
            e.Dispose();
        }

    }


}
