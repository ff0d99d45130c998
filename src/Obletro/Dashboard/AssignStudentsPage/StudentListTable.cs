/*
 * Shows a table of students and VR headsets built from StudentDevicesRepository, with live battery
 * and state taken from NetworkDiscoveryService. Repository and discovery events only set a dirty
 * flag, and Update rebuilds the whole table at most once per frame. Each rebuild destroys every
 * row and then lists paired students, then students without a device, then devices without a
 * student. The two public methods pass straight through to the device controller and the
 * student-select popup factory.
 */
using Obletro.DeviceCommunication;
using Obletro.StudentDeviceManagement;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Obletro.DeviceCommunication.Data;
using Obletro.Dashboard.SelectStudent;

namespace Obletro.Dashboard.AssignStudentsPage
{
    public class StudentListTable : MonoBehaviour
    {
        [SerializeField]
        private Transform rowParent;
        [SerializeField]
        private Row rowPrefab;
        [Inject]
        private StudentDevicesRepository studentDevicesRepository;
        [Inject]
        private StudentDevicesController studentDevicesController;
        [Inject]
        private NetworkDiscoveryService networkDiscoveryService;
        [Inject]
        SelectStudentsPopup.Factory selectStudentsPopupFactory;

        private List<Row> rows;
        /// <summary>
        /// Starts true so that the first Update builds the table even if no change event ever
        /// fires.
        /// </summary>
        private bool needsToBeUpdated = true;

        public void DivideDevicesOverStudents()
        {
            studentDevicesController.DivideDevicesOverStudents();
        }

        public void OpenStudentSelect()
        {
            selectStudentsPopupFactory.Create();
        }

        private void Awake()
        {
            rows = new List<Row>();
        }

        private void Start()
        {
            // All four events feed the same flag, so several changes within one frame cost only
            // one rebuild.
            studentDevicesRepository.DeviceListChanged += MarkForUpdate;
            studentDevicesRepository.StudentsAndDeviceListChanged += MarkForUpdate;
            studentDevicesRepository.StudentsListChanged += MarkForUpdate;
            networkDiscoveryService.DiscoveredDevicesChanged += MarkForUpdate;
        }

        private void OnDestroy()
        {
            // Only the repository is checked for null here, while the discovery service is
            // unsubscribed directly.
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
            // The flag is cleared after the rebuild, so an event raised during UpdateList does not
            // cause another pass.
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
            DeleteAllRows();
            
            foreach (var studentAndDevice in studentDevicesRepository.StudentAndDevices)
            {
                // When connectedVRBril is null, the ?. chains give "-" for the teacher, "%" alone
                // for the battery and a null state text.
                networkDiscoveryService.TryGetDiscoveredDevice(studentAndDevice.ConnectedDevice.Id, out var connectedVRBril);
                var row = Instantiate(rowPrefab, rowParent);
                row.StudentText.text = studentAndDevice.Student.Name;
                row.ClassText.text = "Onbekend";
                row.VRIDText.text = studentAndDevice.ConnectedDevice.Id;
                row.AssignedToText.text = connectedVRBril?.AssignedTeacherName ?? "-";
                row.BatteryText.text = $"{connectedVRBril?.Battery}%";
                row.OnlineText.text = connectedVRBril?.DeviceState;
                rows.Add(row);
            }

            // Students without a headset get dashes everywhere except the status column.
            foreach (var student in studentDevicesRepository.StudentsWaitingOnDevices)
            {
                var row = Instantiate(rowPrefab, rowParent);
                row.StudentText.text = student.Name;
                row.ClassText.text = "-";
                row.VRIDText.text = "-";
                row.AssignedToText.text = "-";
                row.BatteryText.text = "-";
                row.OnlineText.text = "Wacht op bril";
                rows.Add(row);
            }

            // Unpaired devices are still looked up in discovery so that their battery and state
            // can be shown.
            foreach (var device in studentDevicesRepository.DevicesWaitingOnStudent)
            {
                networkDiscoveryService.TryGetDiscoveredDevice(device.Id, out var connectedVRBril);
                var row = Instantiate(rowPrefab, rowParent);
                row.StudentText.text = "-";
                row.ClassText.text = "-";
                row.VRIDText.text = device.Id;
                row.AssignedToText.text = "-";
                row.BatteryText.text = $"{connectedVRBril?.Battery}%";
                row.OnlineText.text = connectedVRBril?.DeviceState;
                rows.Add(row);
            }
        }

        /// <summary>
        /// Destroy removes the GameObjects only at the end of the frame, but the list is cleared at
        /// once. The else branch creates the list if it was never set.
        /// </summary>
        private void DeleteAllRows()
        {
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    Destroy(row.gameObject);
                }
                rows.Clear();
            }
            else
            {
                rows = new List<Row>();
            }
        }
    }
}
