using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Flow through a Venturi flume at critical depth: Q = μ × b × 2/3 × √(2g/3) × h^1.5, with μ
    /// the form factor, b the form width of the throat in m and h the level above its floor.
    /// </summary>
    public static class OverflowVenturiCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, OverflowVenturiChannelCalculationModel calculation)
        {
            var factor = calculation.FormFactor * calculation.FormWidth * 2.0 / 3.0 * Math.Sqrt(2 * calculation.Gravity / 3);
            return RowCalculator.Calculate(measurement, calculation, pressure => RowCalculator.CalculateOverflow(pressure, calculation.Offset, 0, calculation.Density, calculation.Gravity, factor, 1.5));
        }
    }
}
