using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace YSocket.AsyncSocket
{
    /// <summary>
    /// 논블록킹서버소켓
    /// </summary>
    public class QualarexAsyncServerSocket : QualarexAsyncCommon
    {
        Task _vk = null;

        List<Socket> _sockets = new List<Socket>();

        Dictionary<Socket, CancellationTokenSource> _dic = new Dictionary<Socket, CancellationTokenSource>();



        public override void MkNm()
        {
            this.Nm = string.Format("서버[{0}:{1}]", LocalSocketIpEndPoint.Address, LocalSocketIpEndPoint.Port);
        }

        /// <summary>
        /// Returns false without a socket when CheckSocketStart fails. Nothing is awaited, so the
        /// returned task is already complete; accepting continues in callbacks.
        /// </summary>
        public async Task<bool> Start()
        {

            if (!this.CheckSocketStart())
            {
                return false;
            }

            this.LocalSocket = this.GetTcpSocket();
            // Bind throws if the port is already in use, e.g. when a second server starts on 9611.
            this.LocalSocket.Bind(this.LocalSocketIpEndPoint);
            this.LocalSocket.Listen(5);

            this.ActSysMessage?.Invoke("서버시작");
            this.LoopAccept();

            return true;
        }

        /// <summary>
        /// Closes every accepted socket and the listener, so the port is free for the next Start.
        /// </summary>
        public void Close()
        {
            lock (this._sockets)
            {
                foreach (Socket socket in this._sockets)
                {
                    socket.Close();
                }
                this._sockets.Clear();
            }
            this.LocalSocket.Close();

            this.ActSysMessage?.Invoke("서버종료");
        }

        /// <summary>
        /// Only one BeginAccept is pending at a time: the next is queued after the previous
        /// completes, and each accepted socket gets its own receive chain.
        /// </summary>
        private void LoopAccept()
        {



            var task = this.AcceptTaskCompletionSource(this.LocalSocket);

            var ddd = task.GetAwaiter();

            ddd.OnCompleted(() =>
            {

                TaskAwaiter<Socket> tt = ddd;

                // A failed accept, e.g. after the listener is closed, queues no further accept.
                if (task.IsFaulted) return;
                Socket accepted = tt.GetResult();
                lock (this._sockets)
                {
                    this._sockets.Add(accepted);
                }

                this.LoopReceive(accepted);

                this.LoopAccept();
            });

        }

        /// <summary>
        /// 일정간격으로 접속이 유지되었는지 확인하고 사용하지않으면 소켓 삭제
        /// </summary>
        private void Isworking()
        {

            Func<Socket, bool> func = (a) =>
            {
                try
                {
                    int result = a.Send(new byte[1]);
                    if (result > 0)
                        return true;
                    return false;
                }
                catch (Exception e)
                {

                    return false;
                }
            };
            var t = Task.Run(async () =>
            {

                await Task.Delay(2000);
                GC.Collect();
                var deleteList = this._sockets.Where((s) => !func(s)).ToList();
                foreach (Socket item in deleteList)
                {

                    this._sockets.Remove(item);
                    item.Close();
                }

            });

            t.GetAwaiter().OnCompleted(() =>
            {
                this.Isworking();
            });

        }



        /// <summary>
        /// Reads up to 1024 bytes at a time and decodes each read as UTF-8 on its own. There is no
        /// framing, so one read may hold part of a send or several sends.
        /// </summary>
        private void LoopReceive(Socket socket)
        {

            if (socket == null) return;
            if (!socket.Connected) return;

            var t = this.ReceiveTaskCompletionSource(socket);

            var ddd = t.GetAwaiter();


            ddd.OnCompleted(() =>
            {
                // A failed read, e.g. after Close or a reset, and zero bytes, when the peer closed its
                // side, end the loop: the socket is closed and leaves _sockets.
                byte[] ret = t.IsFaulted ? null : ddd.GetResult();
                if (ret == null || ret.Length == 0)
                {
                    lock (this._sockets)
                    {
                        this._sockets.Remove(socket);
                    }
                    socket.Close();
                    return;
                }

                string recv = Encoding.UTF8.GetString(ret);

                this.ActReceiveMessage?.Invoke(recv);
                // The next read is queued only after this message is handed on, so messages reach
                // ActReceiveMessage in read order.
                this.LoopReceive(socket);
            });

        }

        private async void LoopReceive(Socket socket, CancellationToken token)
        {

            if (socket == null) return;
            if (!socket.Connected) return;



            var ddd = await this.ReceiveTaskCompletionSource(socket, token);
            if (ddd == null)
            {
                return;
            }
            if (ddd.Length < 1)
            {
                return;
            }
            byte[] ret = ddd;

            string recv = Encoding.UTF8.GetString(ret);

            this.ActReceiveMessage?.Invoke(recv);
            this.LoopReceive(socket, token);

        }


        private void 자료받기(IAsyncResult ar)
        {
            Socket seli = ar.AsyncState as Socket;

            int workint = seli.EndReceive(ar);

        }

        /// <summary>
        /// Returns null, not a task, for a null or disconnected socket. The result is trimmed to
        /// the bytes read, e.g. a 5-byte read gives a 5-byte array, not the 1024-byte buffer.
        /// </summary>
        public Task<byte[]> ReceiveTaskCompletionSource(Socket socket)
        {

            if (socket == null) return null;
            if (!socket.Connected) return null;

            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>(socket);
            // A fresh buffer per call, so the next read never overwrites data before it is copied.
            byte[] buffer = new byte[1024];


            socket.BeginReceive(buffer, 0, 1024, SocketFlags.None, ar =>
            {
                try
                {
                    Socket inensocket = ar.AsyncState as Socket;


                    int result = inensocket.EndReceive(ar);

                    byte[] param2 = new byte[result];
                    Buffer.BlockCopy(buffer, 0, param2, 0, result);
                    tcs.SetResult(param2);
                }
                catch (Exception e)
                {



                    tcs.SetException(e);
                }

            }, socket);


            return tcs.Task;
        }

        public async Task<byte[]> ReceiveTaskCompletionSource(Socket socket, CancellationToken token)
        {
            if (socket == null) return null;
            if (!socket.Connected) return null;

            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>(socket);

            byte[] buffer = new byte[1024];


            socket.BeginReceive(buffer, 0, 1024, SocketFlags.None, ar =>
            {
                try
                {
                    Socket inensocket = ar.AsyncState as Socket;
                    int result = inensocket.EndReceive(ar);

                    byte[] param2 = new byte[result];
                    Buffer.BlockCopy(buffer, 0, param2, 0, result);
                    tcs.TrySetResult(param2);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }

            }, socket);

            if (token.IsCancellationRequested)
            {
                tcs.SetCanceled();

            }

            return tcs.Task.Result;
        }

        /// <summary>
        /// Completes with the accepted socket or faults with what EndAccept threw; the listener
        /// travels through AsyncState.
        /// </summary>
        public Task<Socket> AcceptTaskCompletionSource(Socket socket)
        {
            TaskCompletionSource<Socket> tcs = new TaskCompletionSource<Socket>(socket);

            socket.BeginAccept(new AsyncCallback(a =>
            {

                try
                {
                    Socket ddd = a.AsyncState as Socket;
                    Socket accepted = ddd.EndAccept(a);
                    tcs.SetResult(accepted);
                }
                catch (Exception ash)
                {
                    tcs.SetException(ash);
                }

            }), socket);
            return tcs.Task;
        }

        private void 접속완료(object sender, SocketAsyncEventArgs accepteEar)
        {
            this.ActSysMessage?.Invoke("접속완료");

            Socket accepted = accepteEar.AcceptSocket;

            //receive Stup~~~~~~~~~~~~~
            SocketAsyncEventArgs qq = new SocketAsyncEventArgs();
            qq.SetBuffer(0, 1024);
            qq.Completed += 수신완료;

            accepteEar.AcceptSocket = null;


            try
            {
                bool willRaiseEvent = accepted.ReceiveAsync(qq);

                
            }
            catch (Exception dd)
            {
                this.ActSysMessage?.Invoke(dd.Message);
            }
            
            
            accepteEar.AcceptSocket = null;
            this.LocalSocket.AcceptAsync(accepteEar);

        }


        private void 수신완료(object sender, SocketAsyncEventArgs e)
        {
            this.ActSysMessage?.Invoke("수신완료");
            IList<ArraySegment<byte>> bufs = e.BufferList;
            byte[] buffer = e.Buffer;

            int ccc = e.BytesTransferred;

        }
    }
}
