/*
 * Derives a device's channel list from block 2 of F100 and maps per-channel reads over it. Every
 * value array re-reads the available channels and then reads each one in turn, so index k belongs
 * to the k-th available channel.
 */
using System;
using System.Linq;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ChannelProvider
{
    /// <summary>
    /// The device's channels (F100 block 2), its recorded channels (F92 0x09), current values (F73)
    /// and limits (F30). All value arrays are parallel to ReadAvailableChannelsFromDevice.
    /// </summary>
    public class ChannelProvider : IChannelProvider
    {
        public ChannelType[] ReadActiveChannelsFromDevice(IDevice device)
        {
            var channels = ReadAvailableChannelsFromDevice(device);
            // Bit k of the 16-bit mask selects the k-th available channel. With channels [A, B, C]
            // and mask 0b101 the result is [A, C].
            var mask = GarvizaProtocol.ToUInt16(GarvizaProtocol.F92(device.Communication, device.Address, 0x09), 0);
            return channels.Where((x, k) => (mask & 1 << k) > 0).ToArray();
        }

        public ChannelType[] ReadAvailableChannelsFromDevice(IDevice device)
        {
            var remote = DeviceTypes.IsIotDevice(device.DeviceInfo.DeviceType);
            var block = GarvizaProtocol.F100(device.Communication, device.Address, 2);
            // Bits 1 to 5 of the two bytes ORed together mark channels. Bit n maps to
            // ChannelSlots[n-1], or to ChannelType 100+n on IoT devices. For example,
            // block[0]=0x06 gives ChannelSlots[0] and ChannelSlots[1].
            var channels = Enumerable.Range(1, 5).Where(n => ((block[0] | block[1]) & 1 << n) > 0).Select(n => remote ? (ChannelType)(100 + n) : GarvizaProtocol.ChannelSlots[n - 1]);
            // Bit 7 of block[1] appends ConTc and ConRaw after the slot channels.
            return ((block[1] & 0x80) > 0 ? channels.Concat(new[] { ChannelType.ConTc, ChannelType.ConRaw }) : channels).ToArray();
        }

        public double[] ReadValuesOfPhysicalChannels(IDevice device)
        {
            return ReadEach(device, x => GarvizaProtocol.F73(device.Communication, device.Address, x));
        }

        public double[] ReadMaxOfPhysicalChannels(IDevice device)
        {
            // Max registers sit at 0x51+2s and min registers at 0x50+2s, for channel slot s.
            return ReadEach(device, x => GarvizaProtocol.F30(device.Communication, device.Address, (byte)(0x51 + 2 * GarvizaProtocol.Slot(x))));
        }

        public double[] ReadMinOfPhysicalChannels(IDevice device)
        {
            return ReadEach(device, x => GarvizaProtocol.F30(device.Communication, device.Address, (byte)(0x50 + 2 * GarvizaProtocol.Slot(x))));
        }

        public ChannelType[] GetDeviceStandardChannels(DeviceType deviceType, int? ioTDeviceTypeId)
        {
            // A device type with no DeviceInfo entry yields an empty array.
            return DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == deviceType)?.PhysicalChannelTypes ?? new ChannelType[0];
        }

        public ChannelType[] GetDeviceStandardChannels(IDevice device)
        {
            return device.DeviceInfo.PhysicalChannelTypes;
        }

        public int? GetConnectionTypeId(IDevice device)
        {
            // Only IoT devices have a connection type; it is the first byte of F92 register 0x0B.
            if (!DeviceTypes.IsIotDevice(device.DeviceInfo.DeviceType))
                return null;
            return GarvizaProtocol.F92(device.Communication, device.Address, 0x0B)[0];
        }

        private double[] ReadEach(IDevice device, Func<ChannelType, float> read)
        {
            return ReadAvailableChannelsFromDevice(device).Select(x => (double)read(x)).ToArray();
        }
    }
}
