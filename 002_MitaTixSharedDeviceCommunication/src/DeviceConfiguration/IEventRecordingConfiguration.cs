/*
 * Gives read/write pairs for a device's event-triggered recording settings: detection and
 * triggered intervals, averaging count, active event, primary and secondary trigger values,
 * trigger channel index and the event itself. Every member takes the device explicitly instead of
 * holding one.
 */
using System;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.EventTrigger;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
	public interface IEventRecordingConfiguration
	{
		TimeSpan ReadEventDetectionInterval(IDevice device);
		void WriteEventDetectionInterval(IDevice device, TimeSpan interval);

		TimeSpan ReadEventTriggeredInterval(IDevice device);
		void WriteEventTriggeredInterval(IDevice device, TimeSpan interval);

		int ReadMeasurementAmountForAverage(IDevice device);
		void WriteMeasurementAmountForAverage(IDevice device, int measurementsAmount);

		RecordingEvent ReadActiveEvent(IDevice device);
		void WriteActiveEvent(IDevice device, RecordingEvent recordingEvent);

		double ReadPrimaryTriggerValue(IDevice device);
		void WritePrimaryTriggerValue(IDevice device, double value);

		double ReadSecondaryTriggerValue(IDevice device);
		void WriteSecondaryTriggerValue(IDevice device, double value);

        /// <summary>
        /// The trigger channel is addressed here by an integer index, not by a ChannelType.
        /// </summary>
        int ReadTriggerChannelIndex(IDevice device);
        void WriteTriggerChannelIndex(IDevice device, int channel);

        Event ReadEvent(IDevice device);
        void WriteEvent(IDevice device, Event ev);
    }
}
