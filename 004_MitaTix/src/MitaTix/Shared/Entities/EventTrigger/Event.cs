using System;
using MitaTix.Shared.Entities.Channel;

namespace MitaTix.Shared.Entities.EventTrigger
{
    /// <summary>
    /// A recording event of a logger: the channel is checked every DetectionInterval; while the
    /// event holds, the mean of MeasurementsForAverage readings is recorded every MeasureInterval.
    /// Thresholds are in the channel's base unit.
    /// </summary>
    public class Event
    {
        public RecordingEvent EventType { get; set; }

        public ChannelInfo TriggerChannel { get; set; }

        public TimeSpan DetectionInterval { get; set; }

        public TimeSpan MeasureInterval { get; set; }

        public int MeasurementsForAverage { get; set; }

        public double PrimaryValue { get; set; }

        public double SecondaryValue { get; set; }
    }
}
