/*
 * Reads and writes a channel's calibration coefficients as device registers, each at a base
 * address plus the channel's slot times a step. Offset and gain registers interleave with step 2,
 * while manometer zeros follow one another with step 1. For slot 2 that gives offset 0x44, gain
 * 0x45 and zero 0x32. ResetCalibration writes the factory values through the same Write path.
 */
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.Calibration
{
    /// <summary>
    /// Calibration coefficients of the channel in slot s (GarvizaProtocol.ChannelSlots): offset F30
    /// 0x40+2s, gain F30 0x41+2s, manometer zero F30 0x30+s; key zero is command 2s of F95.
    /// </summary>
    public class DeviceCalibration : IDeviceCalibration
    {
        /// <summary>
        /// Factory values for every channel: offset 0, gain 1, manometer zero 0.
        /// </summary>
        public void ResetCalibration(IDevice device)
        {
            // Uses every channel the device reports as available, read fresh from the device.
            var channels = new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device);
            foreach (var channel in channels)
            {
                WriteOffset(device, 0, channel);
                WriteGain(device, 1, channel);
                WriteManometerZero(device, 0, channel);
            }
        }

        public double ReadOffset(IDevice device, ChannelType channel) => Read(device, 0x40, 2, channel);
        public void WriteOffset(IDevice device, double offset, ChannelType channel) => Write(device, 0x40, 2, channel, offset);

        public double ReadGain(IDevice device, ChannelType channel) => Read(device, 0x41, 2, channel);
        public void WriteGain(IDevice device, double gain, ChannelType channel) => Write(device, 0x41, 2, channel, gain);

        public double ReadManometerZero(IDevice device, ChannelType channel) => Read(device, 0x30, 1, channel);
        public void WriteManometerZero(IDevice device, double zero, ChannelType channel) => Write(device, 0x30, 1, channel, zero);

        public void SetKeyZero(IDevice device, ChannelType channel)
        {
            // Key zero is sent as command byte 2s, for example 4 for slot 2, rather than written
            // as a register value.
            GarvizaProtocol.F95(device.Communication, device.Address, (byte)(2 * GarvizaProtocol.Slot(channel)));
        }

        private static double Read(IDevice device, int register, int step, ChannelType channel)
        {
            return GarvizaProtocol.F30(device.Communication, device.Address, (byte)(register + step * GarvizaProtocol.Slot(channel)));
        }

        private static void Write(IDevice device, int register, int step, ChannelType channel, double value)
        {
            // The value is narrowed to float for F31, so digits beyond float precision are lost on
            // write.
            GarvizaProtocol.F31(device.Communication, device.Address, (byte)(register + step * GarvizaProtocol.Slot(channel)), (float)value);
        }
    }
}
