namespace Obletro.DeviceCommunication.Data
{
    /// <summary>
    /// Kind of a message a headset sends to the teacher.
    /// </summary>
    public enum ClientMessageType
    {
        RegisterAttendance
    }
}
