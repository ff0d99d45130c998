/*
 * Turns one network discovery answer, a set of string key/value pairs, into a read-only snapshot
 * of a headset's reported status. The constructor reads every value once and stamps the snapshot
 * with the local time it was built. A newer answer therefore needs a new object, and
 * TimeSinceReceived tells how stale this one is.
 */
using System;
using System.Globalization;
using NetworkDiscoveryUnity;

namespace Obletro.DeviceCommunication.Data
{
    /// <summary>
    /// A headset as its last discovery answer described it. Missing or unreadable numbers read as
    /// 0, a missing lesson as -1.
    /// </summary>
    public class DiscoveredDevice
    {
        public DiscoveredDevice(NetworkDiscovery.DiscoveryInfo discoveryInfo)
        {
            var pairs = discoveryInfo.KeyValuePairs;
            string GetString(string key) => pairs.TryGetValue(key, out var value) ? value : null;
            // Parses with the invariant culture, so "12.5" reads the same on a machine whose
            // locale uses a comma. A key that is absent gives a null string, which fails to parse
            // and so yields the fallback.
            double GetNumber(string key, double fallback) =>
                double.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : fallback;

            Id = GetString("id");
            ApplicationVersion = GetString("applicationVersion");
            // The cast truncates toward zero, so a battery of "87.9" gives 87.
            Battery = (int) GetNumber("battery", 0);
            AvailableSpace = (long) GetNumber("availableSpace", 0);
            TotalSpace = (long) GetNumber("totalSpace", 0);
            AssignedStudentName = GetString("assignedStudentName");
            AssignedTeacherName = GetString("assignedTeacherName");
            DeviceState = GetString("deviceState");
            CurrentLessonID = (long) GetNumber("currentLessonId", -1);
            CurrentLessonName = GetString("currentLessonName");
            // A missing or malformed slide id leaves Guid.Empty, because TryParse sets its out
            // value to empty when it fails.
            Guid.TryParse(GetString("currentSlideId"), out var slideId);
            CurrentSlideID = slideId;
            CurrentSlideName = GetString("currentSlideName");
            CurrentSlideTimeSeconds = (float) GetNumber("currentSlideTime", 0);
            LastSeen = DateTime.Now;
        }

        public string Id { get; }
        public string ApplicationVersion { get; }
        public int Battery { get; }
        /// <summary>
        /// Free and total storage in MB.
        /// </summary>
        public long AvailableSpace { get; }
        public long TotalSpace { get; }
        public string AssignedStudentName { get; }
        public string AssignedTeacherName { get; }
        public string DeviceState { get; }
        public long CurrentLessonID { get; }
        public string CurrentLessonName { get; }
        public Guid CurrentSlideID { get; }
        public string CurrentSlideName { get; }
        public float CurrentSlideTimeSeconds { get; }
        public DateTime LastSeen { get; }
        public float TimeSinceReceived => (float) (DateTime.Now - LastSeen).TotalSeconds;
    }
}
