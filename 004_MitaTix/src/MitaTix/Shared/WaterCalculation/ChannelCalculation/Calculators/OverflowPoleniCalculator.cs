using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Flow over a rectangular weir after Poleni: Q = 2/3 × μ × b × √(2g) × h^1.5, with μ the
    /// form factor and b the form width in m.
    /// </summary>
    public static class OverflowPoleniCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, OverflowPoleniChannelCalculationModel calculation)
        {
            var factor = 2.0 / 3.0 * calculation.FormFactor * calculation.FormWidth * Math.Sqrt(2 * calculation.Gravity);
            return RowCalculator.Calculate(measurement, calculation, pressure => RowCalculator.CalculateOverflow(pressure, calculation.Offset, calculation.WallHeight, calculation.Density, calculation.Gravity, factor, 1.5));
        }
    }
}
