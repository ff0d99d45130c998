// Stand-in for NetworkDiscoveryUnity.NetworkDiscovery (NetworkDiscoveryUnity plug-in): LAN discovery over
// UDP, loopback only. Once EnsureServerIsInitialized ran it answers every datagram on ServerPort with the
// UTF-8 JSON of the registered key/value pairs; SendBroadcast sends a request to ClientPort and each answer
// becomes a DiscoveryInfo handed to onReceivedServerResponse on the main thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace NetworkDiscoveryUnity
{
    public class NetworkDiscovery : MonoBehaviour
    {
        public static int ServerPort = 18888; // where this side answers requests
        public static int ClientPort = 18889; // where SendBroadcast sends its requests
        public static IPAddress Address = IPAddress.Loopback;

        public static NetworkDiscovery Instance { get; private set; }

        public class DiscoveryInfo
        {
            public IPEndPoint EndPoint { get; }
            public Dictionary<string, string> KeyValuePairs { get; }
            private readonly float timeWhenReceived = Time.realtimeSinceStartup;
            public float TimeSinceReceived => Time.realtimeSinceStartup - timeWhenReceived;

            public DiscoveryInfo(IPEndPoint endPoint, Dictionary<string, string> keyValuePairs)
            {
                EndPoint = endPoint;
                KeyValuePairs = keyValuePairs ?? new Dictionary<string, string>();
            }
        }

        [Serializable]
        public class ServerDiscoveredEvent : UnityEvent<DiscoveryInfo> { }

        public ServerDiscoveredEvent onReceivedServerResponse = new ServerDiscoveredEvent();

        private readonly Dictionary<string, string> responseData = new Dictionary<string, string>();
        private UdpClient server, client;

        public bool IsServerActive => server != null;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            server?.Dispose();
            client?.Dispose();
            server = client = null;
            if (Instance == this) Instance = null;
        }

        public void RegisterResponseData(string key, string value)
        {
            lock (responseData) responseData[key] = value;
        }

        public void UnRegisterResponseData(string key)
        {
            lock (responseData) responseData.Remove(key);
        }

        public void EnsureServerIsInitialized()
        {
            if (server != null) return;
            try
            {
                server = new UdpClient(new IPEndPoint(Address, ServerPort));
            }
            catch (SocketException e)
            {
                Debug.LogException(e);
                return;
            }
            Task.Run(() => Serve(server));
        }

        public void SendBroadcast()
        {
            if (client == null)
            {
                client = new UdpClient(new IPEndPoint(Address, 0));
                Task.Run(() => Listen(client));
            }
            var request = Encoding.UTF8.GetBytes("discover");
            try { client.Send(request, request.Length, new IPEndPoint(Address, ClientPort)); }
            catch (SocketException e) { Debug.LogWarning("NetworkDiscovery: could not send request: " + e.Message); }
        }

        private async Task Serve(UdpClient socket)
        {
            while (true)
            {
                UdpReceiveResult request;
                try { request = await socket.ReceiveAsync().ConfigureAwait(false); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (socket.Client == null) return; continue; }
                string json;
                lock (responseData) json = JsonConvert.SerializeObject(responseData);
                var answer = Encoding.UTF8.GetBytes(json);
                try { await socket.SendAsync(answer, answer.Length, request.RemoteEndPoint).ConfigureAwait(false); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { }
            }
        }

        private async Task Listen(UdpClient socket)
        {
            while (true)
            {
                UdpReceiveResult answer;
                try { answer = await socket.ReceiveAsync().ConfigureAwait(false); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (socket.Client == null) return; continue; } // e.g. ICMP port unreachable
                Dictionary<string, string> pairs;
                try { pairs = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(answer.Buffer)); }
                catch (JsonException) { continue; }
                var from = answer.RemoteEndPoint;
                EngineLoop.Post(() =>
                {
                    if (this != null && client == socket) onReceivedServerResponse.Invoke(new DiscoveryInfo(from, pairs));
                });
            }
        }
    }
}
