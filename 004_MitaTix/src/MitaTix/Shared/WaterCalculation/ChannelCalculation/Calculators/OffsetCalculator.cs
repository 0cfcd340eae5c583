using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Adds the offset to a channel for each row.
    /// </summary>
    public static class OffsetCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, OffsetChannelCalculationModel calculation, UnitInfo currentUnitOfChannel)
        {
            // The offset is given in the unit the channel is shown in, the values are in the base
            // unit; without a current unit the offset is taken as a base value.
            var offset = currentUnitOfChannel == null ? calculation.Offset : calculation.Offset / currentUnitOfChannel.Factor;
            return RowCalculator.Calculate(measurement, calculation.SourceChannel, null, false, null, null, value => value + offset);
        }
    }
}
