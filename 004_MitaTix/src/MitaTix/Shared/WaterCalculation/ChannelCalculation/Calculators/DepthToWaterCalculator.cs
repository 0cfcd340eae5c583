/*
 * Turns a hydrostatic pressure channel into depth-to-water values, one for each body row inside
 * the optional FromDate/ToDate window. Calculate first finds the channel columns. For each row it
 * then either subtracts the barometric column (CalculateSingle) or treats the pressure as already
 * compensated (CalculateSingleCompensated), and both paths end in the same formula.
 */
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators
{
    public static class DepthToWaterCalculator
    {
        public static Dictionary<DateTime, double?> Calculate(MeasurementFileFormat measurement, DepthToWaterChannelCalculationModel calculation)
        {
            var retVal = new Dictionary<DateTime, double?>();
            var idxHydroChannel = Array.IndexOf(measurement.Header.MeasurementDefinitionsInBody, calculation.HydrostaticPressureChannel.MeasurementDefinitionId);
            var idxBaroChannel = Array.IndexOf(measurement.Header.MeasurementDefinitionsInBody, calculation.BarometricPressureChannel?.MeasurementDefinitionId);
            var needsBaroCompensation = calculation.UseBarometricPressureToCompensate;

            // Both bounds are inclusive, and a null bound leaves that side open.
            var measurements = measurement.Body.Where(x => (calculation.FromDate == null || x.Time.CompareTo(calculation.FromDate) >= 0) && (calculation.ToDate == null || x.Time.CompareTo(calculation.ToDate) <= 0));

            // A missing pressure column, or a barometric column that is required but missing,
            // yields an empty dictionary instead of an exception.
            if (idxHydroChannel < 0)
                return retVal;

            if (needsBaroCompensation && idxBaroChannel < 0)
                return retVal;

            // Add throws on a repeated Time, so the body must hold unique times;
            // ChannelCalculationEngine ensures this before calling.
            foreach (var cur in measurements)
            {
                if (needsBaroCompensation)
                {
                    retVal.Add(cur.Time, CalculateSingle(cur.Values[idxHydroChannel], cur.Values[idxBaroChannel], calculation.Offset, calculation.Density, calculation.Gravity, calculation.InstallationLength));
                }
                else
                {
                    retVal.Add(cur.Time, CalculateSingleCompensated(cur.Values[idxHydroChannel], calculation.Offset, calculation.Density, calculation.Gravity, calculation.InstallationLength));
                }
            }
            
            return retVal;
        }

        public static double? CalculateSingle(double? hydroValue, double? baroValue, double offset, double density, double gravity, double installationLength)
        {
            if (hydroValue == null || baroValue == null)
            {
                return null;
            }
            return CalculateSingleCompensated(hydroValue - baroValue, offset, density, gravity, installationLength);
        }

        public static double? CalculateSingleCompensated(double? pressureValue, double offset, double density, double gravity, double installationLength)
        {
            // Example: pressure 0.5, density 1000, gravity 9.81, installationLength 20 and offset
            // 0 give 20 - 50000/9810 ≈ 14.90; a null pressure yields null.
            return installationLength - ((pressureValue * 100000) / (density * gravity)) + offset;
        }
    }
}
