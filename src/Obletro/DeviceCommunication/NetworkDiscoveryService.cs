/*
 * Finds client devices on the local network by broadcasting discovery requests and keeping a table
 * of the devices that answer. While the component is enabled, one coroutine broadcasts every
 * discoveryUpdateTime seconds. Another coroutine drops devices not heard from for longer than
 * removeAfterNotSeenTime and raises DiscoveredDevicesChanged. After login the component registers
 * this host's own response data, together with properties such as serverPort set through
 * SetOwnProperty. From then on it records responses whose type is client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obletro.DeviceCommunication.Data;
using Obletro.Login;
using NetworkDiscoveryUnity;
using UnityEngine;
using Zenject;

namespace Obletro.DeviceCommunication
{
    public class NetworkDiscoveryService : MonoBehaviour
    {
        public event Action DiscoveredDevicesChanged;
        /// <summary>
        /// Keyed by the id in each response; a later response from the same id replaces the entry.
        /// </summary>
        private readonly Dictionary<string, DiscoveredDevice> discoveredClientsDevices = new Dictionary<string, DiscoveredDevice>();
        /// <summary>
        /// Seconds between broadcasts, and also between cleanup passes.
        /// </summary>
        [SerializeField] private float discoveryUpdateTime = 5;
        /// <summary>
        /// Seconds of silence before removal. Example: with 5 and 20, a device last heard at 0 s
        /// goes at the first check past 20 s, which is at most about 25 s.
        /// </summary>
        [SerializeField] private float removeAfterNotSeenTime = 20;
        [Inject] private OAuthAuthorizer oAuthAuthorizer;


        public IEnumerable<DiscoveredDevice> DiscoveredClientDevices => discoveredClientsDevices.Values;

        public void SetOwnProperty(string propertyName, string value)
        {
            NetworkDiscovery.Instance.RegisterResponseData(propertyName, value);
        }

        public void SetOwnProperty(string propertyName, int value)
        {
            NetworkDiscovery.Instance.RegisterResponseData(propertyName, value.ToString());
        }

        public void Refresh()
        {
            NetworkDiscovery.Instance.SendBroadcast();
        }

        public bool TryGetDiscoveredDevice(string id, out DiscoveredDevice discoveredDevice)
        {
            return discoveredClientsDevices.TryGetValue(id, out discoveredDevice);
        }

        private void Start()
        {
            // Login is subscribed once for the component's lifetime, while the coroutines follow
            // enable and disable.
            oAuthAuthorizer.LoggedIn.AddListener(OnLoggedIn);
        }

        private void OnDestroy()
        {
            oAuthAuthorizer.LoggedIn.RemoveListener(OnLoggedIn);

            // Skips unsubscribing when the discovery singleton is already gone during teardown.
            if (NetworkDiscovery.Instance)
            {
                NetworkDiscovery.Instance.onReceivedServerResponse.RemoveListener(OnReceivedServerResponse);
            }
        }

        private void OnEnable()
        {
            // Both coroutines restart on every enable; OnDisable stops them.
            StartCoroutine(DiscoveryUpdate());
            StartCoroutine(CleanupDiscoveryList());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private void OnLoggedIn(Obletro.Data.Api.Model.User user)
        {
            // Registration waits for login because the user name comes from the login event.
            NetworkDiscovery.Instance.EnsureServerIsInitialized();
            NetworkDiscovery.Instance.RegisterResponseData("type", "host");
            NetworkDiscovery.Instance.RegisterResponseData("id", DeviceInformation.Get().Id);
            NetworkDiscovery.Instance.RegisterResponseData("applicationVersion", Application.version);
            NetworkDiscovery.Instance.RegisterResponseData("userName", user.FullName);
            // Responses are recorded only from here on; before login the table stays empty.
            NetworkDiscovery.Instance.onReceivedServerResponse.AddListener(OnReceivedServerResponse);
        }

        private IEnumerator DiscoveryUpdate()
        {
            // Waits until the discovery singleton is available before the first broadcast.
            yield return new WaitUntil(() => NetworkDiscovery.Instance != null && NetworkDiscovery.Instance);

            while (Application.isPlaying)
            {
                NetworkDiscovery.Instance.SendBroadcast();
                yield return new WaitForSeconds(discoveryUpdateTime);
            }
        }

        private IEnumerator CleanupDiscoveryList()
        {
            yield return new WaitUntil(() => NetworkDiscovery.Instance != null && NetworkDiscovery.Instance);

            while (Application.isPlaying)
            {
                bool needsRefresh = false;
                // Iterates a copy of the keys so entries can be removed; the event fires once per
                // pass even when several devices expire.
                foreach (string id in discoveredClientsDevices.Keys.ToArray())
                {
                    if (discoveredClientsDevices[id].TimeSinceReceived > removeAfterNotSeenTime)
                    {
                        discoveredClientsDevices.Remove(id);
                        needsRefresh = true;
                    }
                }

                if (needsRefresh)
                {
                    DiscoveredDevicesChanged?.Invoke();
                }

                yield return new WaitForSeconds(discoveryUpdateTime);
            }
        }

        private void OnReceivedServerResponse(NetworkDiscovery.DiscoveryInfo discoveryInfo)
        {
            discoveryInfo.KeyValuePairs.TryGetValue("id", out var id);
            discoveryInfo.KeyValuePairs.TryGetValue("type", out var type);

            // Responses without an id are ignored, and so are responses not typed client, such as
            // other hosts.
            if (!string.IsNullOrEmpty(id))
            {
                if (type == "client")
                {
                    discoveredClientsDevices[id] = new DiscoveredDevice(discoveryInfo);
                    // Fires for every client response, including repeats from a known device,
                    // which also refresh that device's entry.
                    DiscoveredDevicesChanged?.Invoke();
                }
            }
        }
    }
}
