using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Force of the pressure on an area for each row: F = p × 100000 × A, in N with p in bar and
    /// A in m².
    /// </summary>
    public static class ForceCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, ForceChannelCalculationModel calculation)
        {
            return RowCalculator.Calculate(measurement, calculation, pressure => pressure * 100000 * calculation.Area);
        }
    }
}
