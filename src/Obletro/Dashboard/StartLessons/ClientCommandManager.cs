/*
 * Turns dashboard actions into HostMessages for student headsets. Each public command builds one
 * message and passes it to Send, which finds each student's connected device in
 * StudentDevicesRepository and sends through ClientsCommunicationService. The group overloads also
 * update two dictionaries keyed by group index: play stores the lesson and clears the pause flag,
 * pause and resume set the flag, and stop removes both entries. The two TryGet methods read these
 * dictionaries, so a group that was never started, or has been stopped, gives false.
 */
using System.Collections.Generic;
using System.Linq;
using Obletro.Dashboard.CreateGroups;
using Obletro.Data.Api.Model;
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.Data;
using Obletro.StudentDeviceManagement;
using Zenject;

namespace Obletro.Dashboard.StartLessons
{
    /// <summary>
    /// Sends lesson commands to the headsets of students. Commands for a group also remember, by
    /// group index, the lesson last started there and whether it is paused; commands for loose
    /// student ids remember nothing.
    /// </summary>
    public class ClientCommandManager
    {
        private readonly StudentDevicesRepository studentDevicesRepository;
        private readonly ClientsCommunicationService clientsCommunicationService;

        /// <summary>
        /// Keyed by Group.Index rather than by the Group object, so any Group with the same index
        /// shares one entry.
        /// </summary>
        private readonly Dictionary<int, Video360ListResponse> lastGroupLessons = new Dictionary<int, Video360ListResponse>();
        /// <summary>
        /// Can hold an entry with no lesson, when pause or resume comes before any play for that
        /// index.
        /// </summary>
        private readonly Dictionary<int, bool> lastGroupPaused = new Dictionary<int, bool>();

        [Inject]
        public ClientCommandManager(StudentDevicesRepository studentDevicesRepository, ClientsCommunicationService clientsCommunicationService)
        {
            this.studentDevicesRepository = studentDevicesRepository;
            this.clientsCommunicationService = clientsCommunicationService;
        }

        public void SendPlayLessonCommand(Video360ListResponse lesson, Group group)
        {
            // The state is written before sending, so it reflects the command even when no student
            // in the group has a headset.
            lastGroupLessons[group.Index] = lesson;
            lastGroupPaused[group.Index] = false;
            SendPlayLessonCommand(lesson, group.Students);
        }

        public void SendPlayLessonCommand(Video360ListResponse lesson, IEnumerable<long> studentIds)
        {
            // The message carries only the lesson's id and title.
            Send(studentIds, HostMessage.CreatePlayLesson(lesson.Id, lesson.Title));
        }

        public void SendPauseLessonCommand(Group group)
        {
            lastGroupPaused[group.Index] = true;
            Send(group.Students, HostMessage.CreatePauseLesson());
        }

        public void SendResumeLessonCommand(Group group)
        {
            lastGroupPaused[group.Index] = false;
            Send(group.Students, HostMessage.CreateResumeLesson());
        }

        public void SendStopCommand(Group group)
        {
            // Removing a key that is not there does nothing, so stopping a group that never played
            // is harmless.
            lastGroupLessons.Remove(group.Index);
            lastGroupPaused.Remove(group.Index);
            SendStopCommand(group.Students);
        }

        public void SendStopCommand(IEnumerable<long> studentIds)
        {
            Send(studentIds, HostMessage.CreateStopLesson());
        }

        public bool TryGetLastGroupLesson(int groupIndex, out Video360ListResponse lesson)
        {
            return lastGroupLessons.TryGetValue(groupIndex, out lesson);
        }

        public bool TryGetLastGroupPaused(int groupIndex, out bool paused)
        {
            return lastGroupPaused.TryGetValue(groupIndex, out paused);
        }

        /// <summary>
        /// Students without a headset are skipped.
        /// </summary>
        private void Send(IEnumerable<long> studentIds, HostMessage message)
        {
            // ToArray takes a snapshot, so the given sequence is enumerated only once.
            foreach (long studentId in studentIds.ToArray())
            {
                // A linear search for each id. If several entries share a student, only the first
                // is used.
                var studentAndDevice = studentDevicesRepository.StudentAndDevices.FirstOrDefault(s => s.Student.Id == studentId);
                if (studentAndDevice != null)
                {
                    clientsCommunicationService.SendToDevice(studentAndDevice.ConnectedDevice.Id, message);
                }
            }
        }
    }
}
