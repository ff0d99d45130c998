/*
 * Shows the devices found by network discovery as table rows and lets the user force-connect any
 * of them. Start subscribes to the discovery service's change event and OnDestroy unsubscribes.
 * Every change rebuilds the whole table from DiscoveredClientDevices. Refresh only forwards to the
 * service's own Refresh.
 */
using Obletro.DeviceCommunication;
using Obletro.StudentDeviceManagement;
using TMPro;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

namespace Obletro.UI.DeviceList
{
    public class DiscoveredDevicesList : MonoBehaviour
    {
        [Inject] private NetworkDiscoveryService networkDiscoveryService;
        [Inject] private StudentDevicesController studentDevicesController;

        [SerializeField] private SimpleTable simpleTable;


        public void Refresh()
        {
            networkDiscoveryService.Refresh();
        }

        private void Start()
        {
            networkDiscoveryService.DiscoveredDevicesChanged += OnDiscoveredDevicesChanged;
            // The header row is set once here; ClearAllRows on later changes destroys only data
            // rows, so the headers stay.
            simpleTable.Setup(new[] { "Options", "Id", "Version", "Battery", "Space", "Last Seen", "Student", "Teacher"});
        }

        private void OnDestroy()
        {
            networkDiscoveryService.DiscoveredDevicesChanged -= OnDiscoveredDevicesChanged;
        }

        private void OnDiscoveredDevicesChanged()
        {
            // Old rows are destroyed before the current list is added, so rows never pile up
            // across events.
            simpleTable.ClearAllRows();

            foreach (var discoveredDevice in networkDiscoveryService.DiscoveredClientDevices)
            {
                // Formats values, e.g. Battery 80 gives "80%", space 512 and 2048 give "512 MB /
                // 2048 MB", and LastSeen shows as 24-hour time. The first Button in the row,
                // inactive ones included, gets a listener for this device's id. The foreach
                // variable is a fresh capture per iteration, so each button connects its own
                // device.
                simpleTable.AddRow(new[]
                {
                    discoveredDevice.Id,
                    $"V{discoveredDevice.ApplicationVersion}",
                    $"{discoveredDevice.Battery}%",
                    $"{discoveredDevice.AvailableSpace} MB / {discoveredDevice.TotalSpace} MB",
                    discoveredDevice.LastSeen.ToString("HH:mm:ss"),
                    discoveredDevice.AssignedStudentName,
                    discoveredDevice.AssignedTeacherName
                })
                    .GetComponentInChildren<Button>(true)
                    .onClick
                    .AddListener(() => studentDevicesController.ForceConnectDevice(discoveredDevice.Id));
            }
        }
    }
}
