/*
 * Works out a device's recording state from status bytes fetched through GarvizaProtocol.F92.
 * ReadRecordingStatus reads byte 1 of selector 0x01 and tests two flag bits. Only when both bits
 * are set does it make three more calls, with selectors 0x03, 0x04 and 0x07, to compare the device
 * clock with the record start time and to check trigger bits. Both times are decoded by
 * byteToDateTime as seconds counted from 1 January 2000.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.ReadDeviceStatus
{
    using MitaTix.Shared.DeviceCommunication.Protocol;
    using MitaTix.Shared.Entities.Device;

    public class ReadRecordingStatusService : IReadRecordingStatusService
    {
        public RecordingStatus ReadRecordingStatus(IDevice device)
        {
            var deviceState = GarvizaProtocol.F92(device.Communication, device.Address, 0x01);
            // Bit 0x20 of byte 1 sets recording and bit 0x40 sets waitingStart; a byte of 0x60
            // sets both.
            var recording = (Convert.ToInt16(deviceState[0x01]) & Convert.ToInt16(0x20)) > 0;
            var waitingStart = (Convert.ToInt16(deviceState[0x01]) & Convert.ToInt16(0x40)) > 0;
            var recordingStatus = RecordingStatus.NotRecording;

            // A clear 0x20 bit gives NotRecording whatever 0x40 holds, so the last branch is
            // reached only with both bits set.
            if (recording && !waitingStart)
            {
                recordingStatus = RecordingStatus.Recording;
            }
            else if (!recording)
            {
                recordingStatus = RecordingStatus.NotRecording;
            }
            else if (waitingStart)
            {
                var deviceDate = ReadDeviceTime(device);
                var startDate = ReadRecordStartTime(device);
                var byteSingle = Convert.ToUInt16(GarvizaProtocol.F92(device.Communication, device.Address, 0x07)[0x01]);
                // TEmin tests bits 0x03 and TE1 tests bits 0x3C of byte 1 from selector 0x07, so
                // both can be true at once.
                var TEmin = (byteSingle & 0x03) > 0;
                var TE1 = (byteSingle & 0x3C) > 0;
                // True only while the device clock is strictly before the start time; equal times
                // count as already started.
                var waitForStart = deviceDate.CompareTo(startDate) < 0;

                // Past the start time an interval trigger records; with no trigger at all the
                // status stays NotRecording even with both flag bits set.
                if ((TEmin || TE1) && waitForStart)
                    recordingStatus = RecordingStatus.WaitingForStartTime;
                else if (TE1 && (!waitForStart))
                    recordingStatus = RecordingStatus.WaitingForEvent;
                else if (TEmin && (!waitForStart))
                    recordingStatus = RecordingStatus.Recording;
            }

            return recordingStatus;
        }

        private DateTime ReadDeviceTime(IDevice device)
        {
            var deviceTimeBytes = GarvizaProtocol.F92(device.Communication, Convert.ToByte(device.Address), 0x03);
            return byteToDateTime(deviceTimeBytes);
        }

        private DateTime ReadRecordStartTime(IDevice device)
        {
            var deviceTimeBytes = GarvizaProtocol.F92(device.Communication, Convert.ToByte(device.Address), 0x04);
            return byteToDateTime(deviceTimeBytes);
        }

        private DateTime byteToDateTime(byte[] bytes)
        {
            // Bytes 0 to 3 form a big-endian unsigned count, so {0x00, 0x01, 0x51, 0x80} gives
            // 86400 seconds, which is 2 January 2000. An array of fewer than four bytes throws
            // IndexOutOfRangeException.
            var secondsSince2000 = Convert.ToUInt64(Math.Pow(2, 24)) * Convert.ToUInt64(bytes[0])
                       + Convert.ToUInt64(Math.Pow(2, 16)) * Convert.ToUInt64(bytes[1])
                       + Convert.ToUInt64(Math.Pow(2, 8)) * Convert.ToUInt64(bytes[2])
                       + Convert.ToUInt64(bytes[3]);
            var startDate = new DateTime(2000, 1, 1);
            var addedTime = TimeSpan.FromSeconds(secondsSince2000);
            return startDate + addedTime;
        }
    }
}
