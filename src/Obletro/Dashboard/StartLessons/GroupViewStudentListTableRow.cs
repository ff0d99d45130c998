/*
 * Displays one student and the state reported by their device, and keeps both so a click can pass
 * the row to its listener. With a null device, every device column is blank except battery, which
 * shows just "%".
 */
using System;
using Obletro.DeviceCommunication.Data;
using Obletro.StudentDeviceManagement;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Obletro.Dashboard.StartLessons
{
    public class GroupViewStudentListTableRow : MonoBehaviour
    {
        /// <summary>
        /// Subscribed by `GroupViewStudentListTable`, which forwards it.
        /// </summary>
        public Action<GroupViewStudentListTableRow> OnRowClicked;
        [SerializeField] private TMP_Text studentText;
        [SerializeField] private TMP_Text lessonText;
        [SerializeField] private TMP_Text slideText;
        [SerializeField] private TMP_Text timeText;
        [SerializeField] private TMP_Text batteryText;
        [SerializeField] private TMP_Text onlineText;
        /// <summary>
        /// Exposed so the click handler can read the student and whether a device with an active
        /// lesson exists.
        /// </summary>
        public Student Student { get; private set; }
        public DiscoveredDevice DiscoveredDevice { get; private set; }

        public void Fill(Student student, DiscoveredDevice discoveredDevice)
        {
            Student = student;
            DiscoveredDevice = discoveredDevice;
            studentText.text = Student.Name;
            lessonText.text = discoveredDevice?.CurrentLessonName;
            slideText.text = discoveredDevice?.CurrentSlideName;
            // The null-conditional chain leaves the text null when there is no device; otherwise
            // the seconds show with no decimal places.
            timeText.text = discoveredDevice?.CurrentSlideTimeSeconds.ToString("F0");
            batteryText.text = discoveredDevice?.Battery + "%";
            onlineText.text = discoveredDevice?.DeviceState;
        }

        /// <summary>
        /// Raises `OnRowClicked` with this row.
        /// </summary>
        public void RowClicked()
        {
            OnRowClicked?.Invoke(this);
        }
    }
}
