using UnityEngine;

namespace Obletro.DeviceCommunication.Data
{
    /// <summary>
    /// This machine as the headsets see it.
    /// </summary>
    public class DeviceInformation
    {
        public string Id { get; private set; }

        public static DeviceInformation Get()
        {
            return new DeviceInformation { Id = SystemInfo.deviceUniqueIdentifier };
        }
    }
}
