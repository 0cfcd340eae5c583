namespace MitaTix.Shared.Entities.EventTrigger
{
    /// <summary>What makes a logger record.</summary>
    public enum RecordingEvent
    {
        NoRecording = 0,

        /// <summary>Records at fixed intervals.</summary>
        Interval = 1,

        /// <summary>Records when the channel changes by more than PrimaryValue.</summary>
        Absolute = 2,

        /// <summary>Records while the channel is bigger than PrimaryValue.</summary>
        ChBiggerThan = 3,

        /// <summary>Records while the channel is below PrimaryValue.</summary>
        Low = 4,

        /// <summary>Records while the sensor is wet.</summary>
        Wet = 5
    }
}
