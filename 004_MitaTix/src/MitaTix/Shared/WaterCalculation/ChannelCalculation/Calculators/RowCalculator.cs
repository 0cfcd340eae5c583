using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    /// <summary>
    /// Row loop shared by the calculators that read one channel, a pressure compensated by an air
    /// pressure channel when the model asks for it, in the way of DepthToWaterCalculator.
    /// </summary>
    internal static class RowCalculator
    {
        /// <summary>The rows of a pressure calculation: its channels, compensation and time span.</summary>
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, PressureChannelCalculationModelBase calculation, Func<double?, double?> calculateSingleCompensated) =>
            Calculate(measurement, calculation.HydrostaticPressureChannel, calculation.BarometricPressureChannel, calculation.UseBarometricPressureToCompensate, calculation.FromDate, calculation.ToDate, calculateSingleCompensated);

        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, ChannelInfo hydrostaticPressureChannel, ChannelInfo barometricPressureChannel,
            bool useBarometricPressureToCompensate, DateTime? fromDate, DateTime? toDate, Func<double?, double?> calculateSingleCompensated)
        {
            var retVal = new Dictionary<DateTime, double?>();
            var idxHydroChannel = Array.IndexOf(measurement.Header.MeasurementDefinitionsInBody, hydrostaticPressureChannel?.MeasurementDefinitionId);
            var idxBaroChannel = Array.IndexOf(measurement.Header.MeasurementDefinitionsInBody, barometricPressureChannel?.MeasurementDefinitionId);

            // A missing channel gives an empty result, not null.
            if (idxHydroChannel < 0 || (useBarometricPressureToCompensate && idxBaroChannel < 0))
                return retVal;

            foreach (var cur in measurement.Body.Where(x => (fromDate == null || x.Time.CompareTo(fromDate) >= 0) && (toDate == null || x.Time.CompareTo(toDate) <= 0)))
            {
                // A missing reading on either channel gives null for that timestamp.
                var pressure = useBarometricPressureToCompensate ? cur.Values[idxHydroChannel] - cur.Values[idxBaroChannel] : cur.Values[idxHydroChannel];
                retVal.Add(cur.Time, calculateSingleCompensated(pressure));
            }

            return retVal;
        }

        /// <summary>
        /// Flow over a weir in m³/s: factor × h^exponent, with h the height in m of the water over
        /// the wall, and 0 while the water stays below it. The wall height is stored as the
        /// pressure of its water column, like the level.
        /// </summary>
        public static double? CalculateOverflow(double? pressure, double offset, double wallHeight, double density, double gravity, double factor, double exponent)
        {
            var height = HeightOfWaterCalculator.CalculateSingleCompensated(pressure, offset, density, gravity) - HeightOfWaterCalculator.CalculateSingleCompensated(wallHeight, 0, density, gravity);
            if (height == null)
            {
                return null;
            }

            return height > 0 ? factor * Math.Pow(height.Value, exponent) : 0;
        }
    }
}
