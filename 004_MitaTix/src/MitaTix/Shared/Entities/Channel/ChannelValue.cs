namespace MitaTix.Shared.Entities.Channel
{
    /// <summary>The last value of a device channel with the range the device reports for it.</summary>
    public class ChannelValue
    {
        public string ChannelName { get; set; }

        public double Value { get; set; }

        public double ChannelMin { get; set; }

        public double ChannelMax { get; set; }
    }
}
