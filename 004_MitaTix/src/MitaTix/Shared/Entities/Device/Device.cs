/*
 * Holds a device's id, its DeviceInfo and the port it is reached through; only Address can change
 * after construction.
 */
using MitaTix.Shared.Entities.Communication;

namespace MitaTix.Shared.Entities.Device
{
    public class Device : IDevice
    {
        public Device(string id, DeviceInfo deviceInfo, ICommunication communication, bool isSupported)
        {
            Id = id;
            DeviceInfo = deviceInfo;
            Communication = communication;
            IsSupported = isSupported;
        }

        public string Id { get; }

        public DeviceInfo DeviceInfo { get; }

        public ICommunication Communication { get; }

        /// <summary>
        /// Starts at 250, the address DemoDevice also answers to.
        /// </summary>
        public byte Address { get; set; } = 250;

        public bool IsSupported { get; }
    }
}
