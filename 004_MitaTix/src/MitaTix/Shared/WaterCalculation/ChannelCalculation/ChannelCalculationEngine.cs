/*
 * Runs channel calculations over a measurement file. Each calculation record is mapped by its type
 * id to a model for that type, and the matching calculator turns it into one value per timestamp.
 * CalculateChannel handles a single record, while CalculateChannels handles every record in the
 * header and keys each result by its model. Both first replace measurement.Body with a list sorted
 * by Time that keeps only the first row for each Time, because the calculators add one dictionary
 * entry per row and would throw on repeated times. That replacement changes the caller's
 * measurement object.
 */
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;
using MitaTix.Shared.WaterCalculation.ChannelCalculation;
using System;
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Calculations.CalculationModels;

namespace MitaTix.Shared.WaterCalculation.ChannelCalculation
{
    public static class ChannelCalculationEngine
    {
        /// <summary>
        /// Returns null when the type id maps to no handled CalculationType; currentUnitInfos is
        /// read only in the Offset case.
        /// </summary>
        public static Dictionary<DateTime, double?> CalculateChannel(MeasurementFileFormat measurement, MeasurementFileFormatChannelCalculation calculation, UnitInfo[] currentUnitInfos)
        {
            //Ensure only Distinct Values from measurement
            measurement.Body = measurement.Body.Distinct(new DistinctTimeInMeasurementsComparer()).OrderBy(a => a.Time).ToList();

            switch (CalculationTypeInfo.GetCalculationType(calculation.CalculationTypeId))
            {
                case CalculationType.HeightOfWater:
                    var calcHeightOfWater = new HeightOfWaterChannelCalculationModel(calculation);
                    return HeightOfWaterCalculator.Calculate(measurement, calcHeightOfWater);
                case CalculationType.DepthToWater:
                    var calcDepthToWater = new DepthToWaterChannelCalculationModel(calculation);
                    // Depth to water may require a barometric column, and DepthToWaterCalculator
                    // returns an empty result when a required column is absent.
                    return DepthToWaterCalculator.Calculate(measurement, calcDepthToWater);
                case CalculationType.HeightOfWaterAboveSea:
                    var calcHeightOfWaterAboveSea = new HeightOfWaterAboveSeaChannelCalculationModel(calculation);
                    return HeightOfWaterAboveSeaCalculator.Calculate(measurement, calcHeightOfWaterAboveSea);
                case CalculationType.Offset:
                    var offsetCalc = new OffsetChannelCalculationModel(calculation);
                    // The unit info is the first entry whose UnitType matches the offset
                    // channel's; FirstOrDefault passes null when none matches, and throws if
                    // currentUnitInfos itself is null.
                    return OffsetCalculator.Calculate(measurement, offsetCalc, currentUnitInfos.FirstOrDefault(x => x.UnitType == offsetCalc.ChannelInfo.UnitType));
                case CalculationType.OverflowPoleni:
                    var calcOverflowPleni = new OverflowPoleniChannelCalculationModel(calculation);
                    return OverflowPoleniCalculator.Calculate(measurement, calcOverflowPleni);
                case CalculationType.OverflowThomson:
                    var calcOverflowThomson = new OverflowThomsonChannelCalculationModel(calculation);
                    return OverflowThomsonCalculator.Calculate(measurement, calcOverflowThomson);
                case CalculationType.OverflowVenturi:
                    var calcOverflowVenturi = new OverflowVenturiChannelCalculationModel(calculation);
                    return OverflowVenturiCalculator.Calculate(measurement, calcOverflowVenturi);
                case CalculationType.Force:
                    var calcForce = new ForceChannelCalculationModel(calculation);
                    return ForceCalculator.Calculate(measurement, calcForce);
                case CalculationType.Tank:
                    var calcTank = new TankChannelCalculationModel(calculation);
                    return TankCalculator.Calculate(measurement, calcTank);
                // Unknown types return null here, whereas CalculateChannels skips them.
                default: return null;
            }
        }

        /// <summary>
        /// Returns null when the measurement, its header or its ChannelCalculations list is null;
        /// otherwise returns a dictionary, possibly empty, with one entry per recognised
        /// calculation.
        /// </summary>
        public static Dictionary<ChannelCalculationModelBase, Dictionary<DateTime, double?>> CalculateChannels(MeasurementFileFormat measurement, UnitInfo[] currentUnitInfos)
        {
            if (measurement?.Header?.ChannelCalculations == null)
                return null;

            //Ensure only Distinct Values from measurement
            measurement.Body = measurement.Body.Distinct(new DistinctTimeInMeasurementsComparer()).OrderBy(a => a.Time).ToList();

            var retVal = new Dictionary<ChannelCalculationModelBase, Dictionary<DateTime, double?>>();

            // The body is deduplicated once before this loop and shared by every calculator call.
            foreach (var calc in measurement.Header.ChannelCalculations)
            {
                switch (CalculationTypeInfo.GetCalculationType(calc.CalculationTypeId))
                {
                    case CalculationType.HeightOfWater:
                        var calcHeightOfWater = new HeightOfWaterChannelCalculationModel(calc);
                        retVal.Add(calcHeightOfWater, HeightOfWaterCalculator.Calculate(measurement, calcHeightOfWater));
                        break;
                    case CalculationType.DepthToWater:
                        var calcDepthToWater = new DepthToWaterChannelCalculationModel(calc);
                        retVal.Add(calcDepthToWater, DepthToWaterCalculator.Calculate(measurement, calcDepthToWater));
                        break;
                    case CalculationType.HeightOfWaterAboveSea:
                        var calcHeightOfWaterAboveSea = new HeightOfWaterAboveSeaChannelCalculationModel(calc);
                        retVal.Add(calcHeightOfWaterAboveSea, HeightOfWaterAboveSeaCalculator.Calculate(measurement, calcHeightOfWaterAboveSea));
                        break;
                    case CalculationType.Offset:
                        var offsetCalc = new OffsetChannelCalculationModel(calc);
                        // This uses the same unit lookup as CalculateChannel, so a null
                        // currentUnitInfos throws only when an Offset calculation is present.
                        retVal.Add(offsetCalc, OffsetCalculator.Calculate(measurement, offsetCalc, currentUnitInfos.FirstOrDefault(x => x.UnitType == offsetCalc.ChannelInfo.UnitType)));
                        break;
                    case CalculationType.OverflowPoleni:
                        var calcOverflowPleni = new OverflowPoleniChannelCalculationModel(calc);
                        retVal.Add(calcOverflowPleni, OverflowPoleniCalculator.Calculate(measurement, calcOverflowPleni));
                        break;
                    case CalculationType.OverflowThomson:
                        var calcOverflowThomson = new OverflowThomsonChannelCalculationModel(calc);
                        retVal.Add(calcOverflowThomson, OverflowThomsonCalculator.Calculate(measurement, calcOverflowThomson));
                        break;
                    case CalculationType.OverflowVenturi:
                        var calcOverflowVenturi = new OverflowVenturiChannelCalculationModel(calc);
                        retVal.Add(calcOverflowVenturi, OverflowVenturiCalculator.Calculate(measurement, calcOverflowVenturi));
                        break;
                    case CalculationType.Force:
                        var calcForce = new ForceChannelCalculationModel(calc);
                        retVal.Add(calcForce, ForceCalculator.Calculate(measurement, calcForce));
                        break;
                    case CalculationType.Tank:
                        var calcTank = new TankChannelCalculationModel(calc);
                        retVal.Add(calcTank, TankCalculator.Calculate(measurement, calcTank));
                        break;
                    // Unrecognised calculation types are left out of the result without notice.
                    default: break;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Treats two rows as equal when their Time values are equal and ignores their channel values,
    /// so Distinct keeps only the first row seen for each timestamp.
    /// </summary>
    public class DistinctTimeInMeasurementsComparer : IEqualityComparer<Measurements>
    {
        public bool Equals(Measurements x, Measurements y)
        {
            return x.Time == y.Time;
        }
        public int GetHashCode(Measurements obj)
        {
            // Hashes only Time so that it agrees with Equals; rows with equal times land in the
            // same bucket.
            return obj.Time.GetHashCode();
        }
    }
}
