using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Computes the height of the water column above the sensor for each row.
    /// </summary>
    public static class HeightOfWaterCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, HeightOfWaterChannelCalculationModel calculation)
        {
            return RowCalculator.Calculate(measurement, calculation, pressure => CalculateSingleCompensated(pressure, calculation.Offset, calculation.Density, calculation.Gravity));
        }

        public static double? CalculateSingleCompensated(double? pressure, double offset, double density, double gravity)
        {
            // Pressure in bar: 0.1 bar with density 998.2 and gravity 9.80665 gives 1.0216 m plus
            // the offset. A null pressure gives null.
            return ((pressure * 100000) / (density * gravity)) + offset;
        }
    }
}
