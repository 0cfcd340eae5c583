using System;

namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>One row of a record: UTC time and one value per channel, in base units (null: no value).</summary>
    public class Measurements
    {
        public DateTime Time { get; set; }

        public double?[] Values { get; set; }
    }
}
