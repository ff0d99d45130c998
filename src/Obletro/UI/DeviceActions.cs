/*
 * Per-row action panel that lets the user assign a connected device to a student through a
 * dropdown, or disconnect it. Both actions go to the StudentDevicesController by device id.
 * SetupForDevice must run before Disconnect or SetStudentOfDevice, because those use the
 * controller and device it stores. SetupForStudent stores only the controller and disables both
 * controls.
 */
using System.Collections.Generic;
using System.Linq;
using Obletro.DeviceCommunication.Data;
using Obletro.StudentDeviceManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.UI
{
    public class DeviceActions : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private Button connectButton;

        /// <summary>
        /// Snapshot of the controller's students taken at setup. Dropdown option indexes map
        /// one-to-one onto this list, so its order must match the options added from it.
        /// </summary>
        private List<Student> students = new List<Student>();
        private StudentDevicesController studentDevicesController;
        private ConnectedDevice connectedDevice;

        public void SetupForDevice(StudentDevicesController studentDevicesController,
            ConnectedDevice connectedDevice)
        {
            this.studentDevicesController = studentDevicesController;
            this.connectedDevice = connectedDevice;

            connectButton.interactable = true;

            students = studentDevicesController.AllStudents.ToList();
            dropdown.ClearOptions();
            // Options are built from the same list in the same order, so option i names
            // students[i].
            dropdown.AddOptions(students.Select(s => s.Name).ToList());
            dropdown.onValueChanged.AddListener(SetStudentOfDevice);
        }

        public void SetupForStudent(StudentDevicesController studentDevicesController, Student student)
        {
            this.studentDevicesController = studentDevicesController;

            // In student mode the panel is read-only: neither control can be used.
            connectButton.interactable = false;
            dropdown.interactable = false;
        }

        public void Disconnect()
        {
            // connectedDevice is only set in SetupForDevice, so this needs that setup first.
            studentDevicesController.DisconnectDevice(connectedDevice.Id);
        }

        public void SetStudentOfDevice(int index)
        {
            // The index comes straight from the dropdown, e.g. choosing the third option gives 2
            // and assigns students[2].
            Student student = students[index];
            studentDevicesController.AssignDeviceToStudent(connectedDevice.Id, student.Id);
        }
    }
}
