using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Flow over a triangular (V-notch) weir after Thomson: Q = 8/15 × μ × tan(α/2) × √(2g) ×
    /// h^2.5, with μ the form factor and α the form angle in degrees.
    /// </summary>
    public static class OverflowThomsonCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, OverflowThomsonChannelCalculationModel calculation)
        {
            var factor = 8.0 / 15.0 * calculation.FormFactor * Math.Tan(calculation.FormAngle * Math.PI / 360) * Math.Sqrt(2 * calculation.Gravity);
            return RowCalculator.Calculate(measurement, calculation, pressure => RowCalculator.CalculateOverflow(pressure, calculation.Offset, calculation.WallHeight, calculation.Density, calculation.Gravity, factor, 2.5));
        }
    }
}
