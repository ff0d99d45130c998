/*
 * Tracks which students are paired with which connected devices and tells each device its
 * assignment. Unpaired students and devices wait in FIFO queues, and pairs are kept in
 * studentsAndDevices. Entries are moved between these places rather than copied. Adding students
 * or devices calls DivideDevicesOverStudents, which pairs queued entries in arrival order. Pairing
 * sends CreateAssignStudent with the student's name; a device left without a student is sent the
 * same message with an empty name. Each change raises one or more of three change events for
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.Data;
using UnityEngine;
using Zenject;

namespace Obletro.StudentDeviceManagement
{
	public class StudentDevicesRepository
	{
		private readonly ClientsCommunicationService clientsCommunicationService;

		/// <summary>
		/// Students without a device, paired in enqueue order by DivideDevicesOverStudents.
		/// </summary>
		private readonly Queue<Student> availableStudents = new Queue<Student>();

		private readonly Queue<ConnectedDevice> availableDevices = new Queue<ConnectedDevice>();

		private readonly List<StudentAndDevice> studentsAndDevices = new List<StudentAndDevice>();

		[Inject]
		public StudentDevicesRepository(ClientsCommunicationService clientsCommunicationService)
		{
			this.clientsCommunicationService = clientsCommunicationService;
		}

		public event Action StudentsListChanged;

		public event Action DeviceListChanged;

		public event Action StudentsAndDeviceListChanged;

		/// <summary>
		/// Sent with every CreateAssignStudent message; the login flow sets it after fetching the
		/// user.
		/// </summary>
		public string TeacherName { get; set; }

		public IEnumerable<Student> StudentsWaitingOnDevices => availableStudents;

		public IEnumerable<ConnectedDevice> DevicesWaitingOnStudent => availableDevices;

		public IEnumerable<StudentAndDevice> StudentAndDevices => studentsAndDevices;

		/// <summary>
		/// Lazy concatenation: each enumeration reads the current state, so code that changes the
		/// repository while iterating must copy it first.
		/// </summary>
		public IEnumerable<Student> AllStudents => availableStudents.Concat(studentsAndDevices.Select(s => s.Student));

		public IEnumerable<ConnectedDevice> AllDevices => availableDevices.Concat(studentsAndDevices.Select(s => s.ConnectedDevice));

		public void AddStudent(Student student)
		{
			AddStudents(new[] { student });
		}

		public void AddStudents(IEnumerable<Student> studentsToAdd)
		{
			foreach (var student in studentsToAdd)
			{
				availableStudents.Enqueue(student);
			}

			StudentsListChanged?.Invoke();
			// New students are paired at once with any devices already waiting.
			DivideDevicesOverStudents();
		}

		public void RemoveStudent(long studentId)
		{
			// ToArray is needed because AllStudents enumerates the queue and list that the
			// overload below modifies, and changing them mid-enumeration would throw. Every
			// student with the id is removed.
			RemoveStudent(AllStudents.Where(s => s.Id == studentId).ToArray());
		}

		public void RemoveStudent(IEnumerable<Student> studentsToRemove)
		{
			foreach (var student in studentsToRemove)
			{
				TryRemoveStudentFromWaitingList(student.Id);
				var studentIndex = studentsAndDevices.FindIndex(d => d.Student.Id == student.Id);
				if (studentIndex >= 0)
				{
					// The device is told it has no student and returns to the waiting queue, where
					// the DivideDevicesOverStudents call at the end may pair it again.
					clientsCommunicationService.SendToDevice(studentsAndDevices[studentIndex].ConnectedDevice.Id,
						HostMessage.CreateAssignStudent(string.Empty, TeacherName));
					availableDevices.Enqueue(studentsAndDevices[studentIndex].ConnectedDevice);
					studentsAndDevices.RemoveAt(studentIndex);
					StudentsAndDeviceListChanged?.Invoke();
					DeviceListChanged?.Invoke();
				}
			}

			DivideDevicesOverStudents();
		}

		public void DivideDevicesOverStudents()
		{
			// Makes as many pairs as the shorter queue allows: 3 waiting students and 2 devices
			// give 2 pairs, and the third student stays queued. The event fires even when no pair
			// is made.
			var studentCount = Mathf.Min(availableStudents.Count, availableDevices.Count);
			for (var i = 0; i < studentCount; i++)
			{
				var student = availableStudents.Dequeue();
				var connectedDevice = availableDevices.Dequeue();
				AssignDeviceAndStudent(connectedDevice, student);
			}

			StudentsAndDeviceListChanged?.Invoke();
		}

		/// <summary>
		/// Returns without action unless both ids are known. A current pair holding the device is
		/// dissolved first, then a current pair holding the student, whose old device is told it is
		/// unassigned. For example, with D paired to A and S paired to E, all four go to the
		/// queues, S gets D, and A and E wait until the next DivideDevicesOverStudents.
		/// </summary>
		public void AssignDeviceToStudent(string deviceId, long studentId)
		{
			if (!AllDevices.Any(d => d.Id == deviceId) || !AllStudents.Any(s => s.Id == studentId))
			{
				return;
			}

			var foundDeviceIndex = studentsAndDevices.FindIndex(d => d.ConnectedDevice.Id == deviceId);
			if (foundDeviceIndex >= 0)
			{
				availableStudents.Enqueue(studentsAndDevices[foundDeviceIndex].Student);
				availableDevices.Enqueue(studentsAndDevices[foundDeviceIndex].ConnectedDevice);
				studentsAndDevices.RemoveAt(foundDeviceIndex);
			}

			var foundStudentIndex = studentsAndDevices.FindIndex(d => d.Student.Id == studentId);
			if (foundStudentIndex >= 0)
			{
				clientsCommunicationService.SendToDevice(studentsAndDevices[foundStudentIndex].ConnectedDevice.Id,
					HostMessage.CreateAssignStudent(string.Empty, TeacherName));
				availableStudents.Enqueue(studentsAndDevices[foundStudentIndex].Student);
				availableDevices.Enqueue(studentsAndDevices[foundStudentIndex].ConnectedDevice);
				studentsAndDevices.RemoveAt(foundStudentIndex);
			}

			var student = availableStudents.First(s => s.Id == studentId);
			var device = availableDevices.First(d => d.Id == deviceId);
			AssignDeviceAndStudent(device, student);
			// First only reads the queues, so these calls take the newly paired student and device
			// out of them.
			TryRemoveStudentFromWaitingList(studentId);
			TryRemoveDeviceFromWaitingList(deviceId);
			StudentsAndDeviceListChanged?.Invoke();
		}

		public void AddDevice(string deviceId)
		{
			// A repeated registration of the same id is ignored.
			if (availableDevices.Any(d => d.Id == deviceId) || studentsAndDevices.Any(s => s.ConnectedDevice.Id == deviceId))
			{
				return;
			}

			availableDevices.Enqueue(new ConnectedDevice { Id = deviceId });
			// A new device first learns the teacher name with an empty student; a pairing made
			// right after may replace it.
			clientsCommunicationService.SendToDevice(deviceId, HostMessage.CreateAssignStudent(string.Empty, TeacherName));
			DeviceListChanged?.Invoke();
			DivideDevicesOverStudents();
		}

		/// <summary>
		/// A paired device's student goes to the end of the waiting queue. Unlike the student
		/// paths, this does not call DivideDevicesOverStudents.
		/// </summary>
		public void RemoveDevice(string deviceId)
		{
			TryRemoveDeviceFromWaitingList(deviceId);

			var studentIndex = studentsAndDevices.FindIndex(d => d.ConnectedDevice.Id == deviceId);
			if (studentIndex >= 0)
			{
				availableStudents.Enqueue(studentsAndDevices[studentIndex].Student);
				studentsAndDevices.RemoveAt(studentIndex);
				StudentsAndDeviceListChanged?.Invoke();
			}
		}

		/// <summary>
		/// Sends the assignment and records the pair; callers must take both out of the waiting
		/// queues themselves.
		/// </summary>
		private void AssignDeviceAndStudent(ConnectedDevice connectedDevice, Student student)
		{
			clientsCommunicationService.SendToDevice(connectedDevice.Id, HostMessage.CreateAssignStudent(student.Name, TeacherName));
			studentsAndDevices.Add(new StudentAndDevice { Student = student, ConnectedDevice = connectedDevice });
		}

		/// <summary>
		/// Queue has no removal by value, so it is rebuilt from the remaining items in their
		/// original order. The method returns whether anything was removed and raises
		/// DeviceListChanged only in that case.
		/// </summary>
		private bool TryRemoveDeviceFromWaitingList(string deviceId)
		{
			var devices = availableDevices.Where(d => d.Id != deviceId).ToList();
			if (devices.Count != availableDevices.Count)
			{
				availableDevices.Clear();
				foreach (var device in devices)
				{
					availableDevices.Enqueue(device);
				}

				DeviceListChanged?.Invoke();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same rebuild as TryRemoveDeviceFromWaitingList, applied to students and raising
		/// StudentsListChanged.
		/// </summary>
		private bool TryRemoveStudentFromWaitingList(long studentId)
		{
			var students = availableStudents.Where(d => d.Id != studentId).ToList();
			if (students.Count != availableStudents.Count)
			{
				availableStudents.Clear();
				foreach (var student in students)
				{
					availableStudents.Enqueue(student);
				}

				StudentsListChanged?.Invoke();
				return true;
			}
			return false;
		}
	}
}
