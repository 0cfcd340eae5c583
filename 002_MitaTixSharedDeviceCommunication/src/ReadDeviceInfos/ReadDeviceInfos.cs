/*
 * Reads a device's identity registers over the Garviza protocol, sending fresh requests on every
 * call with nothing cached. So ReadUniqueSerialNumber costs an F48 and an F69 request, and the
 * type, class, group and firmware methods each send their own F48. The clock and the name are
 * delegated to new ReadDeviceStatus and GeneralDeviceConfiguration instances.
 */
using System;
using System.Linq;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadDeviceInfos
{
    /// <summary>
    /// Identity of a device from F48 (class, group, firmware), F69 (serial) and F92 (EUI); the
    /// clock comes from ReadDeviceStatus, the name (text register F110) from
    /// GeneralDeviceConfiguration.
    /// </summary>
    public class ReadDeviceInfos : IReadDeviceInfos
    {
        public DateTime ReadDeviceTime(IDevice device)
        {
            // A new instance is made per call; it keeps no state of its own between calls.
            return new ReadDeviceStatus.ReadDeviceStatus().ReadDeviceTime(device);
        }

        public string ReadUniqueSerialNumber(IDevice device)
        {
            var identification = GarvizaProtocol.F48(device.Communication, device.Address);
            // When DeviceInfo.GetInfo returns null for the class and group pair, the info already
            // stored on the device object is used.
            var info = DeviceInfo.GetInfo(identification[0], identification[1]) ?? device.DeviceInfo;
            // The serial number comes from a second request (F69) made inside ReadSerialNumber.
            return DeviceHelper.GenerateUniqueSerialNumber(info, ReadSerialNumber(device), string.Empty);
        }

        public string ReadSerialNumber(IDevice device)
        {
            return GarvizaProtocol.F69(device.Communication, device.Address).ToString();
        }

        public string ReadDeviceName(IDevice device)
        {
            return new DeviceConfiguration.GeneralDeviceConfiguration().ReadDeviceName(device);
        }

        public string ReadDeviceType(IDevice device)
        {
            var identification = GarvizaProtocol.F48(device.Communication, device.Address);
            // Class and group joined with a dot, without padding; class 3 and group 7 give "3.7".
            return $"{identification[0]}.{identification[1]}";
        }

        public int ReadDeviceClass(IDevice device)
        {
            return GarvizaProtocol.F48(device.Communication, device.Address)[0];
        }

        public int ReadDeviceGroup(IDevice device)
        {
            return GarvizaProtocol.F48(device.Communication, device.Address)[1];
        }

        public string ReadDeviceFirmwareVersion(IDevice device)
        {
            var identification = GarvizaProtocol.F48(device.Communication, device.Address);
            // Firmware is bytes 2 and 3 of the same F48 reply; bytes 1 and 20 give "1.20" and
            // bytes 1 and 2 give "1.2".
            return $"{identification[2]}.{identification[3]}";
        }

        public string ReadEui(IDevice device)
        {
            // Each reply byte becomes two upper-case hex digits with no separator, so bytes 0x00
            // and 0x1A give "001A".
            return string.Concat(GarvizaProtocol.F92(device.Communication, device.Address, 0x0A).Select(x => x.ToString("X2")));
        }
    }
}
