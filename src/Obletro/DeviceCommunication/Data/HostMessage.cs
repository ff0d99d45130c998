using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obletro.DeviceCommunication.Data
{
    /// <summary>
    /// A command from the teacher to one headset, sent with BinaryFormatter. Only the fields its
    /// kind needs are set: the names for AssignStudent, the lesson for PlayLesson.
    /// </summary>
    [Serializable]
    public class HostMessage
    {
        public enum MessageType
        {
            AssignStudent,
            PlayLesson,
            PauseLesson,
            ResumeLesson,
            StopLesson
        }

        public MessageType messageType;
        public string StudentName { get; private set; }
        public string TeacherName { get; private set; }
        public long LessonId { get; private set; }
        public string LessonName { get; private set; }

        private HostMessage(MessageType messageType)
        {
            this.messageType = messageType;
        }

        /// <summary>
        /// An empty student name frees the headset from its student.
        /// </summary>
        public static HostMessage CreateAssignStudent(string studentName, string teacherName)
        {
            return new HostMessage(MessageType.AssignStudent) { StudentName = studentName, TeacherName = teacherName };
        }

        public static HostMessage CreatePlayLesson(long lessonId, string lessonName)
        {
            return new HostMessage(MessageType.PlayLesson) { LessonId = lessonId, LessonName = lessonName };
        }

        public static HostMessage CreatePauseLesson()
        {
            return new HostMessage(MessageType.PauseLesson);
        }

        public static HostMessage CreateResumeLesson()
        {
            return new HostMessage(MessageType.ResumeLesson);
        }

        public static HostMessage CreateStopLesson()
        {
            return new HostMessage(MessageType.StopLesson);
        }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, this);
                return stream.ToArray();
            }
        }
    }
}
