using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Volume stored in an upright tank for each row: V = A × h in m³, with A the area of the
    /// tank's floor in m² and h the height of the water over the sensor plus the offset.
    /// </summary>
    public static class TankCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, TankChannelCalculationModel calculation)
        {
            return RowCalculator.Calculate(measurement, calculation, pressure => calculation.Area * HeightOfWaterCalculator.CalculateSingleCompensated(pressure, calculation.Offset, calculation.Density, calculation.Gravity));
        }
    }
}
