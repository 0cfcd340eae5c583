/*
 * Covers a device's recording setup and control: memory mode, device clock and record start time,
 * available and active channels, measurement interval, memory size, primary and secondary interval
 * status, and starting, stopping and querying a recording.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
	public interface IRecordingConfiguration
	{
		void WriteMemoryMode(IDevice device, int mode);
		int ReadMemoryMode(IDevice device);

		DateTime ReadDeviceTime(IDevice device);
		DateTime ReadRecordStartTime(IDevice device);

		void WriteDeviceTime(IDevice device, DateTime deviceTime);
		void WriteRecordStartTime(IDevice device, DateTime recordStartTime);

		/// <summary>
		/// Takes no time argument, unlike WriteRecordStartTime.
		/// </summary>
		void WriteRecordStartTimeNow(IDevice device);

		ObservableCollection<AvailableRecordChannel> ReadAvailableAndActivRecordChannels(IDevice device);

		bool IsRecording(IDevice device);

		bool IsPreparedToRecord(IDevice device);

		/// <summary>
		/// Overload taking an explicit start time; the next one takes only the device.
		/// </summary>
		void StartMeasurement(IDevice device, DateTime startTime);

		void StartMeasurement(IDevice device);

		void StopMeasurement(IDevice device);

		void WriteMeasurementInterval(IDevice device, TimeSpan interval);
		TimeSpan ReadMeasurementInterval(IDevice device);

		/// <summary>
		/// Takes the same AvailableRecordChannel collection type that
		/// ReadAvailableAndActivRecordChannels returns, whereas WriteActiveChannels takes plain
		/// channel types.
		/// </summary>
		void WriteChannelsForRecord(IDevice device,
			ObservableCollection<AvailableRecordChannel> recordChannels);
		void WriteActiveChannels(IDevice device, IEnumerable<ChannelType> channelTypes);

		int ReadSizeOfMemory(IDevice device);

		bool PrimaryIntervalActive(IDevice device);
		void WritePrimaryIntervalStatus(IDevice device, bool active);

		bool SecondaryIntervalActive(IDevice device);
		void WriteSecondaryIntervalStatus(IDevice device, bool active);
    }
}
