/*
 * Maps the event trigger onto two device stores: a parameter block read with F114 and written
 * whole with F115, and the trigger kind in byte 1 of F92 register 0x07, changed through F93Bits.
 * Single-field writes read the block, patch bytes at an offset and write it all back. Each such
 * write therefore costs two round trips and keeps the other fields. ReadEvent and WriteEvent
 * handle the whole event at once.
 */
using System;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.EventTrigger;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
    /// <summary>
    /// The event trigger: its kind (RecordingEvent value) in the TE1 bits of F92 [07], its
    /// parameters in F114. The trigger channel is a position in the device's channel list.
    /// </summary>
    public class EventRecordingConfiguration : IEventRecordingConfiguration
    {
        /// <summary>
        /// EventBits selects bits 2 to 5 of the trigger byte, which hold the event code;
        /// IntervalBits selects bits 0 and 1, which ReadActiveEvent tests for an active interval.
        /// </summary>
        private const byte EventBits = 0x3C;
        private const byte IntervalBits = 0x03;

        private readonly IChannelNameService _channelNameService;

        public EventRecordingConfiguration(IChannelNameService channelNameService)
        {
            _channelNameService = channelNameService;
        }

        /// <summary>
        /// Block layout used throughout: detection interval as a 16-bit count of seconds at offset
        /// 0, triggered interval at 2, averaging count at 4, trigger channel index at 5, primary
        /// trigger float at 6 and secondary at 10.
        /// </summary>
        public TimeSpan ReadEventDetectionInterval(IDevice device)
        {
            return TimeSpan.FromSeconds(GarvizaProtocol.ToUInt16(Read(device), 0));
        }

        public void WriteEventDetectionInterval(IDevice device, TimeSpan interval)
        {
            // TotalSeconds is truncated to whole seconds, so 90.7 s is stored as 90.
            Write(device, 0, GarvizaProtocol.FromUInt16((int)interval.TotalSeconds));
        }

        public TimeSpan ReadEventTriggeredInterval(IDevice device)
        {
            return TimeSpan.FromSeconds(GarvizaProtocol.ToUInt16(Read(device), 2));
        }

        public void WriteEventTriggeredInterval(IDevice device, TimeSpan interval)
        {
            Write(device, 2, GarvizaProtocol.FromUInt16((int)interval.TotalSeconds));
        }

        public int ReadMeasurementAmountForAverage(IDevice device)
        {
            return Read(device)[4];
        }

        public void WriteMeasurementAmountForAverage(IDevice device, int measurementsAmount)
        {
            Write(device, 4, new[] { (byte)measurementsAmount });
        }

        /// <summary>
        /// The trigger event; Interval when there is none but an interval is active.
        /// </summary>
        public RecordingEvent ReadActiveEvent(IDevice device)
        {
            // Example: a trigger byte of 0x0D gives code (0x0D & 0x3C) >> 2 = 3, and its interval
            // bits (0x0D & 0x03) are 1.
            var trigger = GarvizaProtocol.F92(device.Communication, device.Address, 0x07)[1];
            var code = (RecordingEvent)((trigger & EventBits) >> 2);
            // Both of these codes fall through to the interval-bit test, so the event bits alone
            // never decide between them.
            if (code == RecordingEvent.NoRecording || code == RecordingEvent.Interval)
                return (trigger & IntervalBits) > 0 ? RecordingEvent.Interval : RecordingEvent.NoRecording;
            return code;
        }

        /// <summary>
        /// NoRecording and Interval clear the trigger event; the intervals are set apart.
        /// </summary>
        public void WriteActiveEvent(IDevice device, RecordingEvent recordingEvent)
        {
            // Interval is written as code 0. Only the EventBits part of byte 1 changes, so the
            // interval bits keep their current value.
            var code = recordingEvent == RecordingEvent.Interval ? 0 : (int)recordingEvent;
            GarvizaProtocol.F93Bits(device.Communication, device.Address, 0x07, 1, EventBits, (byte)(code << 2));
        }

        public double ReadPrimaryTriggerValue(IDevice device)
        {
            // The float is widened to double on read and narrowed back to float on write, so only
            // single precision survives.
            return GarvizaProtocol.ToFloat(Read(device), 6);
        }

        public void WritePrimaryTriggerValue(IDevice device, double value)
        {
            Write(device, 6, GarvizaProtocol.FromFloat((float)value));
        }

        public double ReadSecondaryTriggerValue(IDevice device)
        {
            return GarvizaProtocol.ToFloat(Read(device), 10);
        }

        public void WriteSecondaryTriggerValue(IDevice device, double value)
        {
            Write(device, 10, GarvizaProtocol.FromFloat((float)value));
        }

        public int ReadTriggerChannelIndex(IDevice device)
        {
            return Read(device)[5];
        }

        public void WriteTriggerChannelIndex(IDevice device, int channel)
        {
            Write(device, 5, new[] { (byte)channel });
        }

        /// <summary>
        /// Never null: a device without a trigger gives a NoRecording (or Interval) event.
        /// </summary>
        public Event ReadEvent(IDevice device)
        {
            // The block is read once and decoded here rather than through the single-field
            // readers, which would each fetch it again.
            var data = Read(device);
            var channels = new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device);
            // An index at or past the end of the channel list leaves TriggerChannel null.
            return new Event
            {
                EventType = ReadActiveEvent(device),
                DetectionInterval = TimeSpan.FromSeconds(GarvizaProtocol.ToUInt16(data, 0)),
                MeasureInterval = TimeSpan.FromSeconds(GarvizaProtocol.ToUInt16(data, 2)),
                MeasurementsForAverage = data[4],
                PrimaryValue = GarvizaProtocol.ToFloat(data, 6),
                SecondaryValue = GarvizaProtocol.ToFloat(data, 10),
                TriggerChannel = data[5] < channels.Length ? _channelNameService.GetChannelWithName(device, channels[data[5]]) : null
            };
        }

        /// <summary>
        /// A NoRecording event only clears the trigger; other events write their parameters first.
        /// </summary>
        public void WriteEvent(IDevice device, Event ev)
        {
            // NoRecording and Interval skip the parameter block, so the parameters already on the
            // device stay unchanged.
            if (ev.EventType != RecordingEvent.NoRecording && ev.EventType != RecordingEvent.Interval)
            {
                var channels = new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device);
                // A null trigger channel, or one missing from the device list (IndexOf gives -1),
                // is stored as index 0.
                var channel = ev.TriggerChannel == null ? 0 : Math.Max(0, Array.IndexOf(channels, ev.TriggerChannel.ChannelType));
                // The block is built in layout order and sent with one F115 call, replacing the
                // whole block instead of patching it field by field.
                var data = GarvizaProtocol.Join(GarvizaProtocol.FromUInt16((int)ev.DetectionInterval.TotalSeconds),
                    GarvizaProtocol.FromUInt16((int)ev.MeasureInterval.TotalSeconds));
                data = GarvizaProtocol.Join(data, new[] { (byte)ev.MeasurementsForAverage, (byte)channel });
                data = GarvizaProtocol.Join(data, GarvizaProtocol.FromFloat((float)ev.PrimaryValue));
                GarvizaProtocol.F115(device.Communication, device.Address, GarvizaProtocol.Join(data, GarvizaProtocol.FromFloat((float)ev.SecondaryValue)));
            }

            WriteActiveEvent(device, ev.EventType);
        }

        private static byte[] Read(IDevice device)
        {
            return GarvizaProtocol.F114(device.Communication, device.Address);
        }

        /// <summary>
        /// Read-modify-write: the bytes at the offset are replaced in a freshly read block, so the
        /// other fields keep their device values. A value running past the block's end makes CopyTo
        /// throw before anything is written.
        /// </summary>
        private static void Write(IDevice device, int offset, byte[] value)
        {
            var data = Read(device);
            value.CopyTo(data, offset);
            GarvizaProtocol.F115(device.Communication, device.Address, data);
        }
    }
}
