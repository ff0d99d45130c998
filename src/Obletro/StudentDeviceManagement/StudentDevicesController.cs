/*
 * Links device network events to StudentDevicesRepository and passes UI requests through to it. A
 * RegisterAttendance message adds the sending device, and a lost connection removes it. Devices
 * the teacher forces to connect are advertised through a discovery property until they register.
 * Dispose undoes the two subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using Obletro.DeviceCommunication;
using UnityEngine;
using Zenject;
using ClientMessage = Obletro.DeviceCommunication.Data.ClientMessage;
using ClientMessageType = Obletro.DeviceCommunication.Data.ClientMessageType;
using ConnectedDevice = Obletro.DeviceCommunication.Data.ConnectedDevice;

namespace Obletro.StudentDeviceManagement
{
	public class StudentDevicesController : IDisposable
	{
		private readonly ClientsCommunicationService clientsCommunicationService;
		private readonly NetworkDiscoveryService networkDiscoveryService;
		private readonly StudentDevicesRepository studentDevicesRepository;

		[Inject]
		public StudentDevicesController(ClientsCommunicationService clientsCommunicationService, NetworkDiscoveryService networkDiscoveryService, StudentDevicesRepository studentDevicesRepository)
		{
			this.clientsCommunicationService = clientsCommunicationService;
			this.networkDiscoveryService = networkDiscoveryService;
			this.studentDevicesRepository = studentDevicesRepository;

			// Messages keep arriving at this instance until Dispose unregisters them.
			clientsCommunicationService.RegisterEvents(ClientMessageType.RegisterAttendance, OnNewDevice);
			clientsCommunicationService.ConnectionLost += OnConnectionLost;
		}

		public IEnumerable<Student> AllStudents => studentDevicesRepository.AllStudents;

		public IEnumerable<ConnectedDevice> AllDevices => studentDevicesRepository.AllDevices;

		public void DisconnectDevice(string deviceId)
		{
			clientsCommunicationService.TryDisconnectDevice(deviceId);
		}

		public void AssignDeviceToStudent(string deviceId, long studentId)
		{
			studentDevicesRepository.AssignDeviceToStudent(deviceId, studentId);
		}

		public void DivideDevicesOverStudents()
		{
			studentDevicesRepository.DivideDevicesOverStudents();
		}

		/// <summary>
		/// Ids passed to ForceConnectDevice that have not yet sent RegisterAttendance; the same id
		/// can appear more than once.
		/// </summary>
		private readonly List<string> forcedDevices = new List<string>();
		public void ForceConnectDevice(string id)
		{
			forcedDevices.Add(id);
			// Ids are joined with no separator, e.g. ["a1", "b2"] gives "a1b2". Refresh follows
			// every change to the property.
			networkDiscoveryService.SetOwnProperty("forcedConnection", string.Concat(forcedDevices));
			networkDiscoveryService.Refresh();
		}

		public void Dispose()
		{
			clientsCommunicationService.TryUnregisterEvents(ClientMessageType.RegisterAttendance, OnNewDevice);
			clientsCommunicationService.ConnectionLost -= OnConnectionLost;
		}

		private void OnNewDevice(ClientMessage clientMessage)
		{
			// RemoveAll drops every copy of the id, so a device forced twice is cleared at once.
			// The property is republished only when something was removed.
			if (forcedDevices.RemoveAll(id => id == clientMessage.DeviceId) > 0)
			{
				networkDiscoveryService.SetOwnProperty("forcedConnection", string.Concat(forcedDevices));
				networkDiscoveryService.Refresh();
			}	
			
			// Runs on every registration; the repository ignores ids it already holds.
			studentDevicesRepository.AddDevice(clientMessage.DeviceId);
		}

		/// <summary>
		/// In the repository, the device's student, if any, goes back to the waiting queue.
		/// </summary>
		private void OnConnectionLost(string deviceId)
		{
			studentDevicesRepository.RemoveDevice(deviceId);
		}
	}
}
