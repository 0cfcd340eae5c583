using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Computes the level of the water surface above sea for each row: the height of the
    /// wellhead less the installation length gives the height of the sensor.
    /// </summary>
    public static class HeightOfWaterAboveSeaCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, HeightOfWaterAboveSeaChannelCalculationModel calculation)
        {
            return RowCalculator.Calculate(measurement, calculation, pressure => CalculateSingleCompensated(pressure, calculation.Offset, calculation.Density, calculation.Gravity, calculation.InstallationLength, calculation.AbsoluteHeight));
        }

        public static double? CalculateSingleCompensated(double? pressure, double offset, double density, double gravity, double installationLength, double heightOfWellhead)
        {
            return heightOfWellhead - installationLength + HeightOfWaterCalculator.CalculateSingleCompensated(pressure, offset, density, gravity);
        }
    }
}
