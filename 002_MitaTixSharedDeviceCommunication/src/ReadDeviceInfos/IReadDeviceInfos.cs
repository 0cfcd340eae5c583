/*
 * Reads identifying information from a device: its clock, unique and ordinary serial numbers,
 * name, type, class, group, firmware version and EUI.
 */
using System;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadDeviceInfos
{
    public interface IReadDeviceInfos
    {
        DateTime ReadDeviceTime(IDevice device);

        string ReadUniqueSerialNumber(IDevice device);

        string ReadSerialNumber(IDevice device);

        string ReadDeviceName(IDevice device);

        string ReadDeviceType(IDevice device);

        /// <summary>
        /// Class and group come back as integers, while the type is a string.
        /// </summary>
        int ReadDeviceClass(IDevice device);

        int ReadDeviceGroup(IDevice device);

        string ReadDeviceFirmwareVersion(IDevice device);

        string ReadEui(IDevice device);
    }
}
