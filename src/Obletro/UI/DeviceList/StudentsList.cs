/*
 * Shows the repository's students and devices in a table and rebuilds it at most once per frame.
 * Repository and discovery events only set a flag, and Update rebuilds the whole table when the
 * flag is set. Paired rows come first, then students waiting for a device, then unpaired devices.
 * Each row gets a DeviceActions component set up for its student or device.
 */
using Obletro.DeviceCommunication;
using Obletro.StudentDeviceManagement;
using UnityEngine;
using Zenject;

namespace Obletro.UI.DeviceList
{
	public class StudentsList : MonoBehaviour
	{
		[SerializeField]
		private SimpleTable simpleTable;

		[Inject]
		private StudentDevicesRepository studentDevicesRepository;

		[Inject]
		private StudentDevicesController studentDevicesController;

		[Inject]
		private NetworkDiscoveryService networkDiscoveryService;

		/// <summary>
		/// Starts true so the first Update fills the table.
		/// </summary>
		private bool needsToBeUpdated = true;

		/// <summary>
		/// Entry point for a UI button; the repository's resulting events mark this list for
		/// rebuilding.
		/// </summary>
		public void DivideDevicesOverStudents()
		{
			studentDevicesController.DivideDevicesOverStudents();
		}

		private void Start()
		{
			simpleTable.Setup("Options", "Student name", "Device Id", "State", "Battery");
			// Handlers only set the flag, so several events in one frame lead to a single rebuild.
			studentDevicesRepository.DeviceListChanged += MarkForUpdate;
			studentDevicesRepository.StudentsAndDeviceListChanged += MarkForUpdate;
			studentDevicesRepository.StudentsListChanged += MarkForUpdate;
			networkDiscoveryService.DiscoveredDevicesChanged += MarkForUpdate;
		}

		private void OnDestroy()
		{
			if (studentDevicesRepository != null)
			{
				studentDevicesRepository.DeviceListChanged -= MarkForUpdate;
				studentDevicesRepository.StudentsAndDeviceListChanged -= MarkForUpdate;
				studentDevicesRepository.StudentsListChanged -= MarkForUpdate;
			}

			networkDiscoveryService.DiscoveredDevicesChanged -= MarkForUpdate;
		}

		private void Update()
		{
			if (needsToBeUpdated)
			{
				UpdateList();
				needsToBeUpdated = false;
			}
		}

		private void MarkForUpdate()
		{
			needsToBeUpdated = true;
		}

		private void UpdateList()
		{
			// The table is rebuilt from scratch each time rather than patched.
			simpleTable.ClearAllRows();

			foreach (var entry in studentDevicesRepository.StudentAndDevices)
			{
				// For an undiscovered device, discoveredDevice is null, so the state cell is null
				// and the battery cell is just "%" (null concatenates as empty). A Battery of 80
				// shows "80%".
				networkDiscoveryService.TryGetDiscoveredDevice(entry.ConnectedDevice.Id, out var discoveredDevice);
				simpleTable.AddRow(entry.Student.Name, entry.ConnectedDevice.Id, discoveredDevice?.DeviceState, discoveredDevice?.Battery + "%")
					.GetComponentInChildren<DeviceActions>().SetupForDevice(studentDevicesController, entry.ConnectedDevice);
			}

			foreach (var student in studentDevicesRepository.StudentsWaitingOnDevices)
			{
				// Waiting students have no device, so the device cell is empty and the battery
				// cell shows "-".
				simpleTable.AddRow(student.Name, string.Empty, "Waiting on available device", "-").GetComponentInChildren<DeviceActions>().SetupForStudent(studentDevicesController, student);
			}

			foreach (var connectedDevice in studentDevicesRepository.DevicesWaitingOnStudent)
			{
				networkDiscoveryService.TryGetDiscoveredDevice(connectedDevice.Id, out var discoveredDevice);
				simpleTable.AddRow(string.Empty, connectedDevice.Id, discoveredDevice?.DeviceState, discoveredDevice?.Battery + "%").GetComponentInChildren<DeviceActions>().SetupForDevice(studentDevicesController, connectedDevice);
			}
		}
	}
}
