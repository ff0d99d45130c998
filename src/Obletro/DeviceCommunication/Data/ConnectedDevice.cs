namespace Obletro.DeviceCommunication.Data
{
    /// <summary>
    /// A headset that has registered over TCP, known by its device id.
    /// </summary>
    public class ConnectedDevice
    {
        public string Id { get; set; }
    }
}
