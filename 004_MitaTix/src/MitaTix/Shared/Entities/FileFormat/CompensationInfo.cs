using System;

namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>A barometric compensation: when, from which logger, and the columns it added.</summary>
    public class CompensationInfo
    {
        public DateTime CompensationDateUTC { get; set; }

        public string SourceUniqueSerialNumber { get; set; }

        public int[] GeneratedMeasurementDefinitionIds { get; set; }
    }
}
