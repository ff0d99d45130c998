/*
 * Runs a TCP server that exchanges serialized messages with client devices and routes them through
 * two queues. Network callbacks deserialize incoming ClientMessage objects into a receive queue
 * and record which connection each DeviceId arrived on. SendToDevice and SendToAllDevices only
 * enqueue outgoing HostMessage entries. UpdateLoop, started with the listener by StartServer
 * (which a login triggers), drains both queues: it invokes the handlers registered for each
 * message type and writes outgoing messages to the mapped connection. Closing or disconnecting a
 * connection drops its ids from the map and raises ConnectionLost for each id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Obletro.DeviceCommunication.Data;
using Obletro.Login;
using UnityEngine;
using Unclassified.Net;
using Zenject;

namespace Obletro.DeviceCommunication
{
    public class ClientsCommunicationService : IDisposable
    {
        public event Action<string> ConnectionLost;
        private const int port = 5042;
        private readonly AsyncTcpListener server;
        private readonly OAuthAuthorizer oAuthAuthorizer;
        
        /// <summary>
        /// Handlers for each message type, kept in registration order; a handler added twice runs
        /// twice.
        /// </summary>
        private readonly Dictionary<ClientMessageType, List<Action<ClientMessage>>> callbacks = new Dictionary<ClientMessageType, List<Action<ClientMessage>>>();
        /// <summary>
        /// Binds each DeviceId seen in an incoming message to the connection it came on; nothing is
        /// added on connect, only when a message with a non-empty DeviceId arrives.
        /// </summary>
        private readonly Dictionary<string, AsyncTcpClient> connectedClients = new Dictionary<string, AsyncTcpClient>();

        /// <summary>
        /// Filled by OnReceive and drained one message per UpdateLoop pass, so handlers run from
        /// UpdateLoop rather than from the network callback.
        /// </summary>
        private readonly Queue<ClientMessage> recivedMessages = new Queue<ClientMessage>();
        
        /// <summary>
        /// Each entry pairs a target DeviceId with its message; the id is resolved to a connection
        /// only when UpdateLoop dequeues it.
        /// </summary>
        private readonly Queue<(string deviceId, HostMessage message)> sendingMessages = new Queue<(string deviceId, HostMessage message)>();

        [Inject]
        public ClientsCommunicationService(NetworkDiscoveryService networkDiscoveryService, OAuthAuthorizer oAuthAuthorizer)
        {
            this.oAuthAuthorizer = oAuthAuthorizer;
            oAuthAuthorizer.LoggedIn.AddListener(OnLoggedIn);
            // Discovery responses carry this port so client devices know where to connect, even
            // though the listener starts only after login.
            networkDiscoveryService.SetOwnProperty("serverPort", port);

            // Listens on all IPv6 addresses; each accepted socket goes to RunClientAsync, whose
            // task is not awaited here.
            server = new AsyncTcpListener
            {
                IPAddress = IPAddress.IPv6Any,
                Port = port,
                ClientConnectedCallback = tcpClient => RunClientAsync(tcpClient)
            };
        }

        public void OnLoggedIn(Obletro.Data.Api.Model.User user)
        {
            StartServer();
        }

        public void StartServer()
        {
            // Neither task is awaited, so StartServer returns at once while both keep running.
            server.RunAsync().WrapErrors();
            UpdateLoop().WrapErrors();
        }

        public async Task RunClientAsync(TcpClient tcpClient)
        {
            // Wraps the accepted socket so incoming data goes to OnReceive and closing goes to
            // OnClose; the device stays unidentified until it sends a message.
            var client = new AsyncTcpClient
            {
                ServerTcpClient = tcpClient,
                RemoteEndPoint = tcpClient.Client.RemoteEndPoint,
                ConnectedCallback = OnConnect,
                ReceivedCallback = OnReceive,
                ClosedCallback = OnClose
            };
            // Exceptions from the connection's run end here as a log entry instead of leaving the
            // task.
            try
            {
                await client.RunAsync();
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception while running client: {e}");
            }
        }

        public void Dispose()
        {
            // Stops the listener only; UpdateLoop keeps running until play mode ends.
            server?.Stop(true);
            if (oAuthAuthorizer != null)
            {
                oAuthAuthorizer.LoggedIn.RemoveListener(OnLoggedIn);
            }
        }

        public void RegisterEvents(ClientMessageType messageType, Action<ClientMessage> action)
        {
            if (!callbacks.ContainsKey(messageType))
            {
                callbacks[messageType] = new List<Action<ClientMessage>>();
            }

            callbacks[messageType].Add(action);
        }

        public bool TryUnregisterEvents(ClientMessageType messageType, Action<ClientMessage> action)
        {
            if (callbacks.TryGetValue(messageType, out var actions))
            {
                // List.Remove takes out only the first matching occurrence, so a handler
                // registered twice needs two calls.
                return actions.Remove(action);
            }
            
            return false;
        }

        public void SendToDevice(string deviceId, HostMessage message)
        {
            sendingMessages.Enqueue((deviceId, message));
        }

        public void SendToAllDevices(HostMessage message)
        {
            // Adds one queue entry per device mapped right now, all sharing one message object;
            // devices that map later do not get it. Example: three mapped ids give three entries,
            // sent at least 0.2 s apart by UpdateLoop.
            foreach (var deviceId in connectedClients.Keys)
            {
                sendingMessages.Enqueue((deviceId, message));
            }
        }

        public bool TryDisconnectDevice(string deviceId)
        {
            if (connectedClients.TryGetValue(deviceId, out var tcpClient))
            {
                // Removes the mapping and raises ConnectionLost here directly rather than through
                // OnClose.
                tcpClient.Disconnect();
                tcpClient.Dispose();
                connectedClients.Remove(deviceId);
                ConnectionLost?.Invoke(deviceId);
                return true;
            }

            return false;
        }

        private async Task Send(AsyncTcpClient client, HostMessage message)
        {
            await client.Send(message.ToBytes());
            Debug.Log($"Send {message.messageType}");
        }

        private Task OnConnect(AsyncTcpClient client, bool isReconnected)
        {
            // Nothing is recorded on connect; a device becomes addressable only through its first
            // message with an id.
            return Task.CompletedTask;
        }

        private async Task OnReceive(AsyncTcpClient client, int count)
        {
            MemoryStream stream = null;
            try
            {
                // Reading starts at the front of the client's buffer, so bytes of earlier messages
                // must already have been dequeued.
                stream = new MemoryStream(client.ByteBuffer.Buffer);
                // The binder limits which types the formatter will construct; any other type
                // throws and is handled in the catch below.
                var formatter = new BinaryFormatter { Binder = new ClientMessageBinder() };
                var message = formatter.Deserialize(stream) as ClientMessage;
                // Removes exactly the bytes this graph used, leaving the next message's bytes at
                // the front for the recursive call.
                client.ByteBuffer.Dequeue((int) stream.Position);

                if (!string.IsNullOrEmpty(message.DeviceId))
                {
                    // Any message with an id rebinds that id to this connection, so a device that
                    // reconnects is reached on its newest connection.
                    connectedClients[message.DeviceId] = client;
                }
                
                recivedMessages.Enqueue(message);
                Debug.Log($"Receive from {message.DeviceId} message: {message.messageType}");

                // Messages are bare graphs one after another, so one chunk may hold several; a graph cut
                // off at the end of the bytes throws below and waits for the rest.
                if (client.ByteBuffer.Count > 0)
                {
                    await OnReceive(client, count);
                }
            }
            catch (Exception e)
            {
                // A graph that fails before the end of the bytes is malformed; with no framing the bytes
                // after it cannot be read either, so all are dropped.
                if (stream != null && stream.Position < stream.Length)
                {
                    client.ByteBuffer.Clear();
                }
                Debug.LogException(e);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        private void OnClose(AsyncTcpClient client, bool closedByRemote)
        {
            // Iterates a copy of the keys so entries can be removed inside the loop; every id
            // bound to this connection is dropped, and each raises ConnectionLost.
            foreach (var id in connectedClients.Keys.ToArray())
            {
                if (connectedClients[id] == client)
                {
                    connectedClients.Remove(id);
                    ConnectionLost?.Invoke(id);
                }
            }
        }

        private async Task UpdateLoop()
        {
            while (Application.isPlaying)
            {
                // At most one received and one outgoing message are handled per pass, so a burst
                // is spread over several passes.
                if (recivedMessages.TryDequeue(out var clientMessage))
                {
                    if (callbacks.TryGetValue(clientMessage.messageType, out var actions))
                    {
                        foreach (var action in actions)
                        {
                            action(clientMessage);
                        }
                    }
                }
                if (sendingMessages.TryDequeue(out var message))
                {
                    // An entry whose id is not mapped at this moment is dropped without sending
                    // and without the pause.
                    if (connectedClients.TryGetValue(message.deviceId, out var client))
                    {
                        try
                        {
                            await Send(client, message.message);
                        }
                        catch (Exception e)
                        {
                            // The device has just dropped its connection; OnClose follows.
                            Debug.LogWarning($"Could not send {message.message.messageType} to {message.deviceId}: {e.Message}");
                        }
                        // Pauses 0.2 s after each send attempt, which limits output to about five
                        // messages per second.
                        await Awaiters.Seconds(0.2f);
                    }
                }
                // Yields once per pass, so an idle loop checks both queues once per frame.
                await Awaiters.NextFrame;
            }
        }

        /// <summary>
        /// Restricts deserialization to the message class and its enum; a new instance is set on
        /// each formatter in OnReceive.
        /// </summary>
        private sealed class ClientMessageBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the type named in the stream from its name and assembly; a type that
                // cannot be resolved, or is not listed, throws SerializationException.
                Type type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException($"Type {typeName} is not allowed");
                }

                return type;
            }

            // Exactly the message and what it holds: DeviceId is written as a plain string, which
            // needs no type.
            private static bool IsAllowed(Type type)
            {
                return type == typeof(ClientMessage) || type == typeof(ClientMessageType);
            }
        }
    }
}
