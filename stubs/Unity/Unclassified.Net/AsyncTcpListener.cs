// Stand-in for Unclassified.Net.AsyncTcpListener (AsyncTcpClient library): accepts TCP connections on
// IPAddress:Port and hands each to ClientConnectedCallback on the main thread. Only loopback is used here:
// an "any" address (IPAddress.Any / IPv6Any) listens on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace Unclassified.Net
{
    public class AsyncTcpListener
    {
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile TcpListener listenerRef;

        public IPAddress IPAddress { get; set; } = IPAddress.IPv6Any;
        public int Port { get; set; }
        public Func<TcpClient, Task> ClientConnectedCallback { get; set; }
        public bool IsStarted => listenerRef != null;

        public async Task RunAsync()
        {
            if (listenerRef != null) throw new InvalidOperationException("The listener is already running.");
            var address = IPAddress.Equals(IPAddress.Any) || IPAddress.Equals(IPAddress.IPv6Any) ? IPAddress.Loopback : IPAddress;
            var current = new TcpListener(address, Port);
            current.Start();
            listenerRef = current;
            try
            {
                while (listenerRef == current)
                {
                    TcpClient tcpClient;
                    try { tcpClient = await current.AcceptTcpClientAsync().ConfigureAwait(false); }
                    catch (Exception e) when ((e is ObjectDisposedException || e is SocketException) && listenerRef != current) { break; }
                    lock (clients) clients.Add(tcpClient);
                    if (ClientConnectedCallback == null) continue;
                    _ = AsyncTcpClient.OnMainThread(() => ClientConnectedCallback(tcpClient)).ContinueWith(t =>
                    {
                        lock (clients) clients.Remove(tcpClient);
                        if (t.IsFaulted) Debug.LogException(t.Exception.InnerException);
                    });
                }
            }
            finally
            {
                if (listenerRef == current) listenerRef = null;
                current.Stop();
            }
        }

        public void Stop(bool closeClients)
        {
            var current = listenerRef;
            listenerRef = null;
            current?.Stop();
            if (!closeClients) return;
            lock (clients)
            {
                foreach (var c in clients) c.Dispose();
                clients.Clear();
            }
        }
    }
}
