// Stand-in for Unclassified.Net.AsyncTcpClient and ByteBuffer (AsyncTcpClient library): a TCP connection
// (an accepted ServerTcpClient, or one it opens to IPAddress:Port) whose received bytes are queued in
// ByteBuffer; ConnectedCallback, ReceivedCallback and ClosedCallback run on the main thread.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Unclassified.Net
{
    public class ByteBuffer
    {
        private byte[] buffer = new byte[1024];
        private int count;

        public int Count { get { lock (this) return count; } }

        // A copy of the queued bytes, oldest first.
        public byte[] Buffer
        {
            get { lock (this) { var copy = new byte[count]; Array.Copy(buffer, copy, count); return copy; } }
        }

        public void Enqueue(byte[] data) => Enqueue(new ArraySegment<byte>(data));

        public void Enqueue(ArraySegment<byte> data)
        {
            lock (this)
            {
                if (count + data.Count > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + data.Count));
                Array.Copy(data.Array, data.Offset, buffer, count, data.Count);
                count += data.Count;
            }
        }

        public byte[] Dequeue(int maxCount)
        {
            lock (this)
            {
                int n = Math.Min(Math.Max(maxCount, 0), count);
                var result = new byte[n];
                Array.Copy(buffer, result, n);
                Array.Copy(buffer, n, buffer, 0, count - n);
                count -= n;
                return result;
            }
        }

        public void Clear() { lock (this) count = 0; }
    }

    public class AsyncTcpClient : IDisposable
    {
        private TcpClient tcpClient;
        private NetworkStream stream;
        private volatile bool closing;

        public TcpClient ServerTcpClient { get; set; }
        public EndPoint RemoteEndPoint { get; set; }
        public IPAddress IPAddress { get; set; }
        public int Port { get; set; }
        public Func<AsyncTcpClient, bool, Task> ConnectedCallback { get; set; }
        public Func<AsyncTcpClient, int, Task> ReceivedCallback { get; set; }
        public Action<AsyncTcpClient, bool> ClosedCallback { get; set; }
        public ByteBuffer ByteBuffer { get; private set; } = new ByteBuffer();
        public bool IsClosing => closing;

        public async Task RunAsync()
        {
            bool closedByRemote = false;
            try
            {
                if (ServerTcpClient != null) tcpClient = ServerTcpClient;
                else
                {
                    tcpClient = new TcpClient(IPAddress.AddressFamily);
                    await tcpClient.ConnectAsync(IPAddress, Port).ConfigureAwait(false);
                    RemoteEndPoint = tcpClient.Client.RemoteEndPoint;
                }
                stream = tcpClient.GetStream();
                // The bool given to ConnectedCallback is always false here, because this stub
                // connects once and never reconnects. The library can reconnect automatically, and
                // then it passes true.
                if (ConnectedCallback != null) await OnMainThread(() => ConnectedCallback(this, false)).ConfigureAwait(false);
                var chunk = new byte[10240];
                while (!closing)
                {
                    int n;
                    try { n = await stream.ReadAsync(chunk, 0, chunk.Length).ConfigureAwait(false); }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
                    {
                        closedByRemote = !closing;
                        break;
                    }
                    if (n == 0) { closedByRemote = !closing; break; }
                    ByteBuffer.Enqueue(new ArraySegment<byte>(chunk, 0, n));
                    if (ReceivedCallback != null) await OnMainThread(() => ReceivedCallback(this, n)).ConfigureAwait(false);
                }
            }
            finally
            {
                closing = true;
                tcpClient?.Dispose();
                if (ClosedCallback != null) await OnMainThread(() => { ClosedCallback(this, closedByRemote); return Task.CompletedTask; }).ConfigureAwait(false);
            }
        }

        public async Task Send(ArraySegment<byte> data, CancellationToken cancellationToken = default)
        {
            var s = stream;
            if (s == null || closing || tcpClient?.Connected != true) throw new InvalidOperationException("Not connected.");
            await s.WriteAsync(data.Array, data.Offset, data.Count, cancellationToken).ConfigureAwait(false);
        }

        public void Disconnect()
        {
            closing = true;
            try { tcpClient?.Client?.Shutdown(SocketShutdown.Both); } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
            tcpClient?.Dispose();
        }

        public void Dispose()
        {
            Disconnect();
            ByteBuffer.Clear();
        }

        // Runs a callback on the main thread (as the plug-in does under Unity's synchronization context).
        internal static Task OnMainThread(Func<Task> callback)
        {
            if (EngineLoop.IsMainThread) return callback();
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EngineLoop.Post(async () =>
            {
                try { await callback(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
