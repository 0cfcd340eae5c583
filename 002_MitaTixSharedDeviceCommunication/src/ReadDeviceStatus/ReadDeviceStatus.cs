/*
 * Reports a device's status by reading single F92 registers and the F96 record table again on
 * every call, with nothing cached. The three flag checks test bit masks against one status byte.
 * The memory percentages divide record page counts (the sum of all, or the last one) by the memory
 * size from F92. The recording state is delegated to a ReadRecordingStatusService instance kept
 * for the object's lifetime.
 */
using System;
using System.Linq;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadDeviceStatus
{
    /// <summary>
    /// Battery, memory, clock and status flags from F92; the memory use is counted from the record
    /// table of contents (F96) against the memory size. The recording state comes from
    /// ReadRecordingStatusService.
    /// </summary>
    public class ReadDeviceStatus : IReadDeviceStatus
    {
        /// <summary>
        /// Bit masks in the status byte that ReadStatus returns; each flag method tests only its
        /// own bit, so several can be true at once.
        /// </summary>
        private const byte Charging = 0x01;
        private const byte PeakMode = 0x02;
        private const byte RecordError = 0x04;

        private readonly ReadRecordingStatusService _recordingStatus = new ReadRecordingStatusService();

        public int ReadUsedMemoryPercent(IDevice device)
        {
            var pages = RecordPageCounts(device);
            // The page counts are summed and the result is truncated by the cast: 100 and 50 pages
            // of a 600-page memory give 25. This costs one F96 request per record plus one F92
            // request.
            return (int)(100.0 * pages.Sum() / ReadMemorySize(device));
        }

        public double ReadLastRecordMemoryPercent(IDevice device)
        {
            var pages = RecordPageCounts(device);
            // An empty record table returns 0 without reading the memory size. Otherwise the
            // result is not truncated: a last record of 30 pages out of 600 gives 5.0.
            return pages.Length == 0 ? 0 : 100.0 * pages.Last() / ReadMemorySize(device);
        }

        public int ReadBatteryLevelPercent(IDevice device)
        {
            return GarvizaProtocol.F92(device.Communication, device.Address, 0x02)[0];
        }

        public bool IsCharging(IDevice device)
        {
            return (ReadStatus(device) & Charging) > 0;
        }

        public DateTime ReadDeviceTime(IDevice device)
        {
            // The device clock is decoded from offset 0 of the F92 reply.
            return GarvizaProtocol.ToDateTime(GarvizaProtocol.F92(device.Communication, device.Address, 0x03), 0);
        }

        public bool IsInPeakMode(IDevice device)
        {
            return (ReadStatus(device) & PeakMode) > 0;
        }

        public bool IsRecording(IDevice device)
        {
            return _recordingStatus.ReadRecordingStatus(device) == RecordingStatus.Recording;
        }

        public bool IsPreparedToRecord(IDevice device)
        {
            var status = _recordingStatus.ReadRecordingStatus(device);
            // Only the two waiting states count as prepared; Recording itself does not.
            return status == RecordingStatus.WaitingForEvent || status == RecordingStatus.WaitingForStartTime;
        }

        public bool IsEndlessRecording(IDevice device)
        {
            // Only a first byte of exactly 1 means endless recording; any other value is false.
            return GarvizaProtocol.F92(device.Communication, device.Address, 0x06)[0] == 1;
        }

        public bool HasRecordError(IDevice device)
        {
            return (ReadStatus(device) & RecordError) > 0;
        }

        private static byte ReadStatus(IDevice device)
        {
            return GarvizaProtocol.F92(device.Communication, device.Address, 0x01)[0];
        }

        private static int ReadMemorySize(IDevice device)
        {
            return (int)GarvizaProtocol.ToUInt32(GarvizaProtocol.F92(device.Communication, device.Address, 0x05), 0);
        }

        private static int[] RecordPageCounts(IDevice device)
        {
            // Byte 0 of table entry 0 holds the record count, and entries 1 to count hold the
            // records, each with its page count at offset 2. A count of 0 gives an empty array.
            var count = GarvizaProtocol.F96(device.Communication, device.Address, 0)[0];
            return Enumerable.Range(1, count)
                .Select(n => GarvizaProtocol.ToUInt16(GarvizaProtocol.F96(device.Communication, device.Address, (byte)n), 2))
                .ToArray();
        }
    }
}
