/*
 * Reads and writes the recording settings in the F92 registers, writing through F93. Clock and
 * recording status come from a ReadDeviceStatus instance held for the object's lifetime. Start,
 * stop and the interval switches change single bits through F93Bits. F93Bits reads the whole
 * register, changes only the masked bits of byte 1 and writes the register back, so the other bits
 * keep their values. Channel selection turns each wanted channel's position in the device's
 * available-channel list into a bit of the two-byte mask in F92 [09].
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
    /// <summary>
    /// Recording setup and control in the F92 registers: memory mode, clock, start time, record
    /// flags (start now = recording, start at a date = recording and waiting for start), the
    /// recorded channel mask, the primary interval and the interval trigger bits.
    /// </summary>
    public class RecordingConfiguration : IRecordingConfiguration
    {
        /// <summary>
        /// Covers both status bits of byte 1: recording (0x20) and waiting for start (0x40). Start
        /// and stop replace only these two bits.
        /// </summary>
        private const byte RecordFlags = 0x60;
        private const byte Recording = 0x20;
        /// <summary>
        /// Bits of byte 1 of the trigger register F92 [07]. The trigger event occupies bits 0x3C of
        /// the same byte.
        /// </summary>
        private const byte PrimaryInterval = 0x01;
        private const byte SecondaryInterval = 0x02;

        private readonly ReadDeviceStatus.ReadDeviceStatus _deviceStatus = new ReadDeviceStatus.ReadDeviceStatus();

        public void WriteMemoryMode(IDevice device, int mode)
        {
            // Only the low 8 bits of mode are sent, so 257 is written as 1.
            GarvizaProtocol.F93(device.Communication, device.Address, 0x06, new[] { (byte)mode });
        }

        public int ReadMemoryMode(IDevice device)
        {
            return GarvizaProtocol.F92(device.Communication, device.Address, 0x06)[0];
        }

        public DateTime ReadDeviceTime(IDevice device)
        {
            return _deviceStatus.ReadDeviceTime(device);
        }

        public DateTime ReadRecordStartTime(IDevice device)
        {
            // The four bytes at offset 0 are big-endian seconds since 2000-01-01, counted on the
            // device's clock.
            return GarvizaProtocol.ToDateTime(GarvizaProtocol.F92(device.Communication, device.Address, 0x04), 0);
        }

        public void WriteDeviceTime(IDevice device, DateTime deviceTime)
        {
            GarvizaProtocol.F93(device.Communication, device.Address, 0x03, GarvizaProtocol.FromDateTime(deviceTime));
        }

        public void WriteRecordStartTime(IDevice device, DateTime recordStartTime)
        {
            GarvizaProtocol.F93(device.Communication, device.Address, 0x04, GarvizaProtocol.FromDateTime(recordStartTime));
        }

        public void WriteRecordStartTimeNow(IDevice device)
        {
            // Uses the device's own clock rather than the PC clock, so the start time agrees with
            // the device even when the two clocks differ.
            WriteRecordStartTime(device, ReadDeviceTime(device));
        }

        public ObservableCollection<AvailableRecordChannel> ReadAvailableAndActivRecordChannels(IDevice device)
        {
            var provider = new ChannelProvider.ChannelProvider();
            var active = provider.ReadActiveChannelsFromDevice(device);
            return new ObservableCollection<AvailableRecordChannel>(provider.ReadAvailableChannelsFromDevice(device)
                .Select(x => new AvailableRecordChannel { RecordChannelName = x.ToString(), IsChannelActive = active.Contains(x) }));
        }

        public bool IsRecording(IDevice device)
        {
            return _deviceStatus.IsRecording(device);
        }

        public bool IsPreparedToRecord(IDevice device)
        {
            return _deviceStatus.IsPreparedToRecord(device);
        }

        public void StartMeasurement(IDevice device, DateTime startTime)
        {
            // The start time is written before the flags are set. Both bits are then set, arming
            // the device. For example, status byte 0x85 becomes (0x85 & ~0x60) | 0x60 = 0xE5.
            WriteRecordStartTime(device, startTime);
            GarvizaProtocol.F93Bits(device.Communication, device.Address, 0x01, 1, RecordFlags, RecordFlags);
        }

        public void StartMeasurement(IDevice device)
        {
            WriteRecordStartTimeNow(device);
            // Sets the recording bit and clears the waiting bit. For example, 0x45 becomes 0x05 |
            // 0x20 = 0x25.
            GarvizaProtocol.F93Bits(device.Communication, device.Address, 0x01, 1, RecordFlags, Recording);
        }

        public void StopMeasurement(IDevice device)
        {
            // Clears both bits, whether the device was recording or waiting.
            GarvizaProtocol.F93Bits(device.Communication, device.Address, 0x01, 1, RecordFlags, 0);
        }

        public void WriteMeasurementInterval(IDevice device, TimeSpan interval)
        {
            // Sent as whole milliseconds in a big-endian uint32. The cast drops the fraction, so
            // 1500.7 ms becomes 1500.
            GarvizaProtocol.F93(device.Communication, device.Address, 0x08, GarvizaProtocol.FromUInt32((uint)interval.TotalMilliseconds));
        }

        public TimeSpan ReadMeasurementInterval(IDevice device)
        {
            return TimeSpan.FromMilliseconds(GarvizaProtocol.ToUInt32(GarvizaProtocol.F92(device.Communication, device.Address, 0x08), 0));
        }

        public void WriteChannelsForRecord(IDevice device, ObservableCollection<AvailableRecordChannel> recordChannels)
        {
            // Entries are matched to the device's channels by the text of ChannelType.ToString.
            // Names that the device does not list are ignored. WriteActiveChannels then reads the
            // available-channel list a second time.
            WriteActiveChannels(device, new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device)
                .Where(x => recordChannels.Any(y => y.IsChannelActive && y.RecordChannelName == x.ToString())));
        }

        public void WriteActiveChannels(IDevice device, IEnumerable<ChannelType> channelTypes)
        {
            var channels = new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device);
            // Sets bit k for each wanted channel at position k. The positions are distinct, so Sum
            // acts as a bitwise OR. For example, with available [P1, T, P2] and wanted {P1, P2},
            // the mask is 1 + 4 = 5, sent as 00 05. Only the low 16 bits fit in the register.
            var mask = channels.Select((x, k) => channelTypes.Contains(x) ? 1 << k : 0).Sum();
            GarvizaProtocol.F93(device.Communication, device.Address, 0x09, GarvizaProtocol.FromUInt16(mask));
        }

        public int ReadSizeOfMemory(IDevice device)
        {
            // The register holds the size in memory pages.
            return (int)GarvizaProtocol.ToUInt32(GarvizaProtocol.F92(device.Communication, device.Address, 0x05), 0);
        }

        public bool PrimaryIntervalActive(IDevice device)
        {
            // Byte 1 of the trigger register carries the interval bits.
            return (GarvizaProtocol.F92(device.Communication, device.Address, 0x07)[1] & PrimaryInterval) > 0;
        }

        public void WritePrimaryIntervalStatus(IDevice device, bool active)
        {
            // Only the 0x01 bit changes; the secondary and event bits are written back unchanged.
            GarvizaProtocol.F93Bits(device.Communication, device.Address, 0x07, 1, PrimaryInterval, active ? PrimaryInterval : (byte)0);
        }

        public bool SecondaryIntervalActive(IDevice device)
        {
            return (GarvizaProtocol.F92(device.Communication, device.Address, 0x07)[1] & SecondaryInterval) > 0;
        }

        public void WriteSecondaryIntervalStatus(IDevice device, bool active)
        {
            // Only the 0x02 bit changes; the other trigger bits keep their values.
            GarvizaProtocol.F93Bits(device.Communication, device.Address, 0x07, 1, SecondaryInterval, active ? SecondaryInterval : (byte)0);
        }
    }
}
