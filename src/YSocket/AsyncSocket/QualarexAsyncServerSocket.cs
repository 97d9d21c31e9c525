/*
 * Runs a TCP listener on the configured end point and reads UTF-8 text from each accepted client.
 * Start binds, listens and begins an accept loop; each accepted socket joins _sockets and gets its
 * own receive loop. Both loops are chains of task continuations in which each completion starts
 * the next Begin call. Received text goes out through ActReceiveMessage and status through
 * ActSysMessage. Close closes the tracked sockets and the listener, which makes the pending accept
 * and reads fail and so ends the loops; _sockets is locked on itself where the loops and Close
 * touch it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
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
            // For an end point with address A and port 9611 the name is 서버[A:9611].
            this.Nm = string.Format("서버[{0}:{1}]", LocalSocketIpEndPoint.Address, LocalSocketIpEndPoint.Port);
        }

        /// <summary>
        /// async with no await, so it completes synchronously; an exception from Bind or Listen,
        /// such as a port already in use, is stored in the returned task instead of being thrown.
        /// </summary>
        public async Task<bool> Start()
        {

            if (!this.CheckSocketStart())
            {
                return false;
            }

            this.LocalSocket = this.GetTcpSocket();
            this.LocalSocket.Bind(this.LocalSocketIpEndPoint);
            // Backlog of 5 is the queue length for connections not yet accepted.
            this.LocalSocket.Listen(5);

            this.ActSysMessage?.Invoke("서버시작");
            // Not awaited: it returns once the first BeginAccept is issued, and accepting
            // continues in continuations.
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
            // Closing the listener makes the pending EndAccept throw, which faults the accept task
            // so LoopAccept stops.
            this.LocalSocket.Close();

            this.ActSysMessage?.Invoke("서버종료");
        }

        private void LoopAccept()
        {



            // One BeginAccept per pass; the continuation handles the result and then calls
            // LoopAccept again for the next client. OnCompleted resumes on the
            // SynchronizationContext current at this call, so when Start runs on a UI thread the
            // accept and receive continuations run there too.
            var task = this.AcceptTaskCompletionSource(this.LocalSocket);

            var awaiter = task.GetAwaiter();

            awaiter.OnCompleted(() =>
            {

                // A failed accept, e.g. after the listener is closed, queues no further accept.
                if (task.IsFaulted) return;
                Socket accepted = awaiter.GetResult();
                lock (this._sockets)
                {
                    this._sockets.Add(accepted);
                }

                // Starts this client's read chain before waiting for the next client, so several
                // clients are read side by side.
                this.LoopReceive(accepted);

                this.LoopAccept();
            });

        }

        /// <summary>
        /// 일정간격으로 접속이 유지되었는지 확인하고 사용하지않으면 소켓 삭제
        /// </summary>
        private void Isworking()
        {

            // A socket counts as alive when a 1-byte send succeeds, and any exception counts as
            // dead; the probe writes a real zero byte into the client's stream.
            Func<Socket, bool> canSend = (a) =>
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
            // Every 2000 ms one run probes each tracked socket and removes and closes those that
            // fail; the continuation then starts the next run.
            var t = Task.Run(async () =>
            {

                await Task.Delay(2000);
                GC.Collect();
                var deleteList = this._sockets.Where((s) => !canSend(s)).ToList();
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



        private void LoopReceive(Socket socket)
        {

            // Returns without reading for a null or disconnected socket, and such a socket is not
            // removed from _sockets here.
            if (socket == null) return;
            if (!socket.Connected) return;

            var t = this.ReceiveTaskCompletionSource(socket);

            var awaiter = t.GetAwaiter();


            awaiter.OnCompleted(() =>
            {
                // A failed read, e.g. after Close or a reset, and zero bytes, when the peer closed its
                // side, end the loop: the socket is closed and leaves _sockets.
                byte[] ret = t.IsFaulted ? null : awaiter.GetResult();
                if (ret == null || ret.Length == 0)
                {
                    lock (this._sockets)
                    {
                        this._sockets.Remove(socket);
                    }
                    socket.Close();
                    return;
                }

                // No framing: each read of up to 1024 bytes is decoded alone and reported once, so
                // one sent string may arrive in several calls or several strings in one, and a
                // UTF-8 character split between reads decodes as replacement characters.
                string recv = Encoding.UTF8.GetString(ret);

                this.ActReceiveMessage?.Invoke(recv);
                // Called from the continuation, so the next read is issued only after this one is
                // handled and one read is pending per socket.
                this.LoopReceive(socket);
            });

        }

        /// <summary>
        /// Token-driven variant of the same read, decode and report chain, but a null or empty read
        /// just stops without closing the socket or removing it from _sockets.
        /// </summary>
        private async void LoopReceive(Socket socket, CancellationToken token)
        {

            if (socket == null) return;
            if (!socket.Connected) return;



            var ret = await this.ReceiveTaskCompletionSource(socket, token);
            if (ret == null)
            {
                return;
            }
            if (ret.Length < 1)
            {
                return;
            }

            string recv = Encoding.UTF8.GetString(ret);

            this.ActReceiveMessage?.Invoke(recv);
            this.LoopReceive(socket, token);

        }


        private void 자료받기(IAsyncResult ar)
        {
            Socket socket = ar.AsyncState as Socket;

            int count = socket.EndReceive(ar);

        }

        /// <summary>
        /// Wraps one BeginReceive of up to 1024 bytes in a task whose result is a copy trimmed to
        /// the count read; 0 bytes means the peer closed its side. Returns null, not a task, for a
        /// null or disconnected socket.
        /// </summary>
        public Task<byte[]> ReceiveTaskCompletionSource(Socket socket)
        {

            if (socket == null) return null;
            if (!socket.Connected) return null;

            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>(socket);
            byte[] buffer = new byte[1024];


            socket.BeginReceive(buffer, 0, 1024, SocketFlags.None, ar =>
            {
                try
                {
                    Socket innerSocket = ar.AsyncState as Socket;


                    int result = innerSocket.EndReceive(ar);

                    // Sized to the count, e.g. a 5-byte read gives a 5-byte array rather than the
                    // 1024-byte buffer.
                    byte[] received = new byte[result];
                    Buffer.BlockCopy(buffer, 0, received, 0, result);
                    tcs.SetResult(received);
                }
                catch (Exception e)
                {



                    // Faults the task; LoopReceive checks IsFaulted before reading the result.
                    tcs.SetException(e);
                }

            }, socket);


            return tcs.Task;
        }

        /// <summary>
        /// Same single read, but the method blocks on the task's Result, so it finishes only when
        /// the read does. The token is checked once, right after the receive is issued; if
        /// cancellation was already requested, the task is marked cancelled and Result throws.
        /// </summary>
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
                    Socket innerSocket = ar.AsyncState as Socket;
                    int result = innerSocket.EndReceive(ar);

                    byte[] received = new byte[result];
                    Buffer.BlockCopy(buffer, 0, received, 0, result);
                    // TrySet rather than Set, because the token check below may already have
                    // cancelled the task.
                    tcs.TrySetResult(received);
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
        /// Wraps one BeginAccept on the listening socket in a task that yields the accepted socket,
        /// or is faulted when EndAccept throws, as after the listener is closed.
        /// </summary>
        public Task<Socket> AcceptTaskCompletionSource(Socket socket)
        {
            TaskCompletionSource<Socket> tcs = new TaskCompletionSource<Socket>(socket);

            socket.BeginAccept(new AsyncCallback(a =>
            {

                try
                {
                    Socket listener = a.AsyncState as Socket;
                    Socket accepted = listener.EndAccept(a);
                    tcs.SetResult(accepted);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }

            }), socket);
            return tcs.Task;
        }

        /// <summary>
        /// SocketAsyncEventArgs accept handler: starts one receive on the accepted socket with 수신완료
        /// as its handler, then clears AcceptSocket so the same args can serve the next
        /// AcceptAsync. Only that first receive is issued, since 수신완료 starts no further read.
        /// </summary>
        private void 접속완료(object sender, SocketAsyncEventArgs acceptArgs)
        {
            this.ActSysMessage?.Invoke("접속완료");

            Socket accepted = acceptArgs.AcceptSocket;

            //receive Stup~~~~~~~~~~~~~
            SocketAsyncEventArgs receiveArgs = new SocketAsyncEventArgs();
            receiveArgs.SetBuffer(0, 1024);
            receiveArgs.Completed += 수신완료;

            acceptArgs.AcceptSocket = null;


            try
            {
                accepted.ReceiveAsync(receiveArgs);

                
            }
            catch (Exception e)
            {
                this.ActSysMessage?.Invoke(e.Message);
            }
            
            
            acceptArgs.AcceptSocket = null;
            this.LocalSocket.AcceptAsync(acceptArgs);

        }


        /// <summary>
        /// Reports the completion through ActSysMessage only; the received bytes do not reach
        /// ActReceiveMessage.
        /// </summary>
        private void 수신완료(object sender, SocketAsyncEventArgs e)
        {
            this.ActSysMessage?.Invoke("수신완료");
            IList<ArraySegment<byte>> bufs = e.BufferList;
            byte[] buffer = e.Buffer;

            int count = e.BytesTransferred;

        }
    }
}
