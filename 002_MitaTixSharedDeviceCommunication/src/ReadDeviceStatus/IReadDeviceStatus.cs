/*
 * Queries a device's status: memory use, battery and charging, clock, and flags for peak mode,
 * recording, prepared, endless recording and record errors.
 */
using System;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadDeviceStatus
{
	public interface IReadDeviceStatus
	{
        /// <summary>
        /// Used memory is an integer percent, while the last record's share comes back as a double.
        /// </summary>
        int ReadUsedMemoryPercent(IDevice device);

        double ReadLastRecordMemoryPercent(IDevice device);

        int ReadBatteryLevelPercent(IDevice device);

        bool IsCharging(IDevice device);

        DateTime ReadDeviceTime(IDevice device);

        bool IsInPeakMode(IDevice device);

        bool IsRecording(IDevice device);

        bool IsPreparedToRecord(IDevice device);

        bool IsEndlessRecording(IDevice device);

        bool HasRecordError(IDevice device);
	}
}
