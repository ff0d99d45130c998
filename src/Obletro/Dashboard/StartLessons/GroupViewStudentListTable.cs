/*
 * Shows one group's students in a table, with live values from each student's paired device.
 * Rebuilds are lazy: `SetGroup`, repository and discovery events, and a five-second coroutine only
 * set a flag. `Update` then rebuilds all rows at most once per frame. Row clicks are passed on
 * through `OnRowClicked`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obletro.Dashboard.CreateGroups;
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.Data;
using Obletro.StudentDeviceManagement;
using UnityEngine;
using Zenject;

namespace Obletro.Dashboard.StartLessons
{
    public class GroupViewStudentListTable : MonoBehaviour
    {
        /// <summary>
        /// Raised with whichever row the user clicked; `StartLessonsPage` uses it to open the
        /// lesson view.
        /// </summary>
        public Action<GroupViewStudentListTableRow> OnRowClicked;
        
        /// <summary>
        /// Seconds between forced rebuilds, so device values such as battery and slide time refresh
        /// even when no change event fires.
        /// </summary>
        private const float forceMarkForUpdateInterval = 5;
        
        [SerializeField] private Transform rowParent;
        [SerializeField] private GroupViewStudentListTableRow rowPrefab;
        [Inject] private StudentDevicesRepository studentDevicesRepository;
        [Inject] private NetworkDiscoveryService networkDiscoveryService;

        /// <summary>
        /// Lets several events within one frame lead to a single rebuild.
        /// </summary>
        private bool needsToBeUpdated = true;

        private Group group;
        private List<GroupViewStudentListTableRow> rows;

        /// <summary>
        /// Stores the group; its rows appear on the next `Update`, not right away.
        /// </summary>
        public void SetGroup(Group group)
        {
            this.group = group;
            MarkForUpdate();
        }

        /// <summary>
        /// Starts the periodic refresh as soon as the component wakes.
        /// </summary>
        private void Awake()
        {
            rows = new List<GroupViewStudentListTableRow>();
            StartCoroutine(MarkForUpdateLoop());
        }

        private void Start()
        {
            // Every list or discovery change only marks the table, leaving the rebuild to
            // `Update`.
            studentDevicesRepository.DeviceListChanged += MarkForUpdate;
            studentDevicesRepository.StudentsAndDeviceListChanged += MarkForUpdate;
            studentDevicesRepository.StudentsListChanged += MarkForUpdate;
            networkDiscoveryService.DiscoveredDevicesChanged += MarkForUpdate;
        }

        /// <summary>
        /// Unsubscribes so the services stop calling into a destroyed component.
        /// </summary>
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

        /// <summary>
        /// The flag is cleared only after the rebuild.
        /// </summary>
        private void Update()
        {
            if (needsToBeUpdated)
            {
                UpdateList();
                needsToBeUpdated = false;
            }
        }

        private void MarkForUpdate() => needsToBeUpdated = true;

        /// <summary>
        /// Runs endlessly while the coroutine lives, marking the table every
        /// `forceMarkForUpdateInterval` seconds.
        /// </summary>
        private IEnumerator MarkForUpdateLoop()
        {
            while (true)
            {
                yield return new WaitForSeconds(forceMarkForUpdateInterval);
                MarkForUpdate();
            }
        }

        /// <summary>
        /// Recreates one row per student id in `group.Students`, in group order. `First` throws if
        /// an id is not in `AllStudents`. A student with no paired device, or whose device is not
        /// discovered, gets a null device and blank device columns.
        /// </summary>
        private void UpdateList()
        {
            DeleteAllRows();
            foreach (var studentId in group.Students)
            {
                var student = studentDevicesRepository.AllStudents.First(s => s.Id == studentId);
                StudentAndDevice studentAndDevice = studentDevicesRepository.StudentAndDevices.FirstOrDefault(sd => sd.Student.Id == studentId);
                DiscoveredDevice discoveredDevice = null;
                if (studentAndDevice != null)
                {
                    // The return value is not checked; the row receives whatever the out parameter
                    // holds.
                    networkDiscoveryService.TryGetDiscoveredDevice(studentAndDevice.ConnectedDevice.Id, out discoveredDevice);
                }
                
                var row = Instantiate(rowPrefab, rowParent);
                row.Fill(student, discoveredDevice);
                // Only new rows are subscribed; the old rows and their handlers are destroyed by
                // `DeleteAllRows`.
                row.OnRowClicked += RowClicked;
                rows.Add(row);
            }
        }

        private void RowClicked(GroupViewStudentListTableRow row)
        {
            OnRowClicked?.Invoke(row);
        }


        /// <summary>
        /// Destroys the row objects and empties the list, or creates the list if it does not exist
        /// yet.
        /// </summary>
        private void DeleteAllRows()
        {
            if (rows != null)
            {
                foreach (var row in rows)
                    Destroy(row.gameObject);
                
                rows.Clear();
            }
            else
                rows = new List<GroupViewStudentListTableRow>();
        }
    }
}
