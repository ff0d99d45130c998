namespace Obletro.DeviceCommunication.ApplicationData
{
    /// <summary>
    /// Service for sharing files with the headsets. It is bound at start and injected into the test
    /// scripts; nothing calls it yet.
    /// </summary>
    public class ShareFilesService
    {
    }
}
