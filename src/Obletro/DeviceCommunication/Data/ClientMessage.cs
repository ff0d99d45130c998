using System;

namespace Obletro.DeviceCommunication.Data
{
    /// <summary>
    /// A message from a headset, sent with BinaryFormatter; DeviceId names the sending headset.
    /// </summary>
    [Serializable]
    public class ClientMessage
    {
        public ClientMessageType messageType;

        public ClientMessage(ClientMessageType messageType, string deviceId)
        {
            this.messageType = messageType;
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
    }
}
