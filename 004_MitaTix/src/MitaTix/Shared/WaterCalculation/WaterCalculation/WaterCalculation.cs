/*
 * Turns pressure series into water level, depth or height-above-sea series, and sorts measurement
 * definition ids into families. GetNeededMeasurementDefinitionIds reads the P1 and P2 ids from the
 * settings block that matches the calculation type. CalculateSeries picks that block's offset, A
 * and B and passes both series to CalculateE, CalculateF or CalculateG. Each of these computes (p1
 * - p2) * 100000 / (density * gravity) plus constants, negated for depth.
 * ExcludeMeasurementsWithUniqueTime pairs two time-keyed series on equal timestamps. The Is…
 * checks cast an int to ChannelType and compare it against fixed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.WaterCalculation.WaterCalculation;

namespace MitaTix.Shared.WaterCalculation.WaterCalculation
{ 
    public static class WaterCalculation
    {
        /// <summary>
        /// Only the three water types fill the list; any other type returns it empty. P1 is added
        /// before P2, each only when set, so the list holds zero to two entries and keeps
        /// duplicates.
        /// </summary>
        public static List<ChannelType> GetNeededMeasurementDefinitionIds(ChannelType waterCalculationType,
            WaterCalculationSettingsViewModel waterCalculationSettings)
        {
            var neededMeasurementDefinitionIds = new List<ChannelType>();
            switch (waterCalculationType)
            {
                case ChannelType.WaterLevel:
                    AddNeededMeasurementDefinitionIds(neededMeasurementDefinitionIds, waterCalculationSettings.HeightCalculationSettings.P1, waterCalculationSettings.HeightCalculationSettings.P2);
                    break;
                case ChannelType.WaterDepth:
                    AddNeededMeasurementDefinitionIds(neededMeasurementDefinitionIds, waterCalculationSettings.DepthCalculationSettings.P1, waterCalculationSettings.DepthCalculationSettings.P2);
                    break;
                case ChannelType.WaterLevelOverSea:
                    AddNeededMeasurementDefinitionIds(neededMeasurementDefinitionIds, waterCalculationSettings.HeightAboveSeeLevelCalculationSettings.P1, waterCalculationSettings.HeightAboveSeeLevelCalculationSettings.P2);
                    break;
            }

            return neededMeasurementDefinitionIds;
        }

        private static void AddNeededMeasurementDefinitionIds(List<ChannelType> neededMeasurementDefinitionIds, double? pressure1Id, double? pressure2Id)
        {
            if (pressure1Id.HasValue)
            {
                // The stored double goes through Convert.ToInt32, which rounds to the nearest
                // integer (halves to even) before the cast, so 3.0 becomes channel type 3.
                var p1 = (ChannelType)Convert.ToInt32(pressure1Id);
                neededMeasurementDefinitionIds.Add(p1);
            }
            if (pressure2Id.HasValue)
            {
                var p2 = (ChannelType) Convert.ToInt32(pressure2Id);
                neededMeasurementDefinitionIds.Add(p2);
            }
        }


        /// <summary>
        /// Returns one value per index, up to the shorter pressure series. Unset offset, A and B
        /// count as 0, and types other than the three water ones return an empty list.
        /// </summary>
        public static List<double> CalculateSeries(ChannelType waterCalculationType,
            WaterCalculationSettingsViewModel settings,
            List<double> measurementsPressure1, List<double> measurementsPressure2)
        {
            var calculatedSeries = new List<double>(measurementsPressure1.Count());

            // With no second series, a zero list the length of the first is substituted, so the
            // formulas subtract nothing.
            if (!measurementsPressure2.Any())
            {
                measurementsPressure2 = new List<double>(new double[measurementsPressure1.Count()]);
            }

            var density = settings.Density;
            var gravity = settings.Gravity;
            var a = 0.0;
            double b = 0;
            double offset = 0;

            // Guards the division in the Calculate helpers: a zero density or gravity gives an
            // empty series instead of infinite values.
            if (density * gravity == 0)
            {
                return calculatedSeries;
            }

            switch (waterCalculationType)
            {
                case ChannelType.WaterLevel:
                    if (settings.HeightCalculationSettings.Offset.HasValue)
                        offset = settings.HeightCalculationSettings.Offset.Value;

                    // Example with density 998.2 and gravity 9.80665: the divisor is about 10.216,
                    // so a difference p1 - p2 of 0.1 gives about 1.02 plus offset.
                    CalculateE(measurementsPressure1, measurementsPressure2, calculatedSeries, density, gravity, a, b, offset, factor: 100000);

                    break;

                case ChannelType.WaterDepth:
                    if (settings.DepthCalculationSettings.Offset.HasValue)
                        offset = settings.DepthCalculationSettings.Offset.Value;

                    if (settings.DepthCalculationSettings.B.HasValue)
                        b = settings.DepthCalculationSettings.B.Value;

                    // Depth uses the negated divisor plus B and offset. With the same density and
                    // gravity, a difference of 0.1 and B of 5 gives about 3.98.
                    CalculateF(measurementsPressure1, measurementsPressure2, calculatedSeries, density, gravity, a, b, offset, factor: 100000);

                    break;

                case ChannelType.WaterLevelOverSea:
                    if (settings.HeightAboveSeeLevelCalculationSettings.Offset.HasValue)
                        offset = settings.HeightAboveSeeLevelCalculationSettings.Offset.Value;

                    if (settings.HeightAboveSeeLevelCalculationSettings.B.HasValue)
                        b = settings.HeightAboveSeeLevelCalculationSettings.B.Value;

                    if (settings.HeightAboveSeeLevelCalculationSettings.A.HasValue)
                        a = settings.HeightAboveSeeLevelCalculationSettings.A.Value;

                    // Height above sea adds A minus B plus offset. A difference of 0.1 with A 100
                    // and B 5 gives about 96.02.
                    CalculateG(measurementsPressure1, measurementsPressure2, calculatedSeries, density, gravity, a, b, offset, factor: 100000);

                    break;
            }

            return calculatedSeries;
        }

        /// <summary>
        /// True for the water, tank, flow and multi-sensor families combined, plus
        /// DifferentialPressureG. An int that matches no listed value returns false without error.
        /// </summary>
        public static bool IsACalculatedSeries(int measurementDefinitionId)
        {
            var measurementType = (ChannelType)measurementDefinitionId;

            return measurementType == ChannelType.WaterLevel ||// Water level H
                measurementType == ChannelType.WaterDepth ||
                measurementType == ChannelType.WaterLevelOverSea ||
                measurementType == ChannelType.StoredVolume ||
                measurementType == ChannelType.StoredMass ||
                measurementType == ChannelType.TankLevel ||
                measurementType == ChannelType.FlowNoCalc ||
                measurementType == ChannelType.FlowVNotch ||
                measurementType == ChannelType.FlowParshall ||
                measurementType == ChannelType.DischargeHedstrom ||
                measurementType == ChannelType.DischargeParshallStandard ||
                measurementType == ChannelType.DischargeParshall ||
                measurementType == ChannelType.DischargeVNotch ||
                measurementType == ChannelType.DischargeSutro ||
                measurementType == ChannelType.DifferentialPressureG;
        }

        public static bool IsAWaterCalculatedSeries(int measurementDefinitionId)
        {
            var measurementType = (ChannelType)measurementDefinitionId;

            return measurementType == ChannelType.WaterLevel || // WaterLevel 
                measurementType == ChannelType.WaterDepth || // WaterDepth
                measurementType == ChannelType.WaterLevelOverSea; // WaterLevelOverSea
        }

        public static bool IsATankCalculatedSeries(int measurementDefinitionId)
        {
            var measurementType = (ChannelType)measurementDefinitionId;

            return
                measurementType == ChannelType.StoredVolume ||
                measurementType == ChannelType.StoredMass ||
                measurementType == ChannelType.TankLevel;
        }

        public static bool IsAFlowCalculatedSeries(int measurementDefinitionId)
        {
            var measurementType = (ChannelType)measurementDefinitionId;

            return
                measurementType == ChannelType.FlowNoCalc ||
                measurementType == ChannelType.FlowVNotch ||
                measurementType == ChannelType.FlowParshall;
        }

        public static bool IsAMultiSensorCalculatedSeries(int measurementDefinitionId)
        {
            var measurementType = (ChannelType)measurementDefinitionId;

            return
                measurementType == ChannelType.DischargeHedstrom ||
                measurementType == ChannelType.DischargeParshallStandard ||
                measurementType == ChannelType.DischargeParshall ||
                measurementType == ChannelType.DischargeVNotch ||
                measurementType == ChannelType.DischargeSutro;
        }

        /// <summary>
        /// Pairs two time-sorted series, keeping only timestamps found in both, and returns P1
        /// values, P2 values and times in step. Without a second series it keeps each non-null P1
        /// value with its time.
        /// </summary>
        private static (List<double> P1, List<double> P2, List<DateTime> Time)
            ExcludeMeasurementsWithUniqueTime(
                SortedList<DateTime, double?> measurementsPressure1,
                SortedList<DateTime, double?> measurementsPressure2)
        {
            var p1 = new List<double>();
            var p2 = new List<double>();
            var time = new List<DateTime>();

            if (measurementsPressure2 == null)
            {
                foreach (var key in measurementsPressure1)
                {
                    if (key.Value.HasValue)
                    {
                        p1.Add(key.Value.Value);
                        time.Add(key.Key);
                    }
                }
                p2 = new List<double>(p1.Count); // Use neutral offset of 0 for calculation.

                return (p1, p2, time);
            }

            using var enumP1 = measurementsPressure1.GetEnumerator();
            using var enumP2 = measurementsPressure2.GetEnumerator();

            // Merge walk: whichever enumerator has the earlier key advances until the keys match.
            // Running out of either one ends the method with what has been collected so far.
            while (enumP1.MoveNext() && enumP2.MoveNext())
            {
                var timeP1 = enumP1.Current.Key;
                var timeP2 = enumP2.Current.Key;
                // Example: P1 times 1, 2, 4 and P2 times 2, 3, 4 first advance P1 from 1 to 2,
                // then P2 from 3 to 4, giving pairs at 2 and 4.
                while (timeP1 != timeP2)
                {
                    while (timeP1 > timeP2)
                    {
                        if (enumP2.MoveNext())
                        {
                            timeP2 = enumP2.Current.Key;
                            continue;
                        }

                        // Returning here drops the remaining P1 entries, because no later P2 time
                        // exists that could match them.
                        return (p1, p2, time);
                    }

                    while (timeP1 < timeP2)
                    {
                        if (enumP1.MoveNext())
                        {
                            timeP1 = enumP1.Current.Key;
                            continue;
                        }

                        return (p1, p2, time);
                    }
                }

                if (enumP1.Current.Value.HasValue) // Only add to list when P1 is not null; a missing P2 is taken as 0.
                {
                    p1.Add(enumP1.Current.Value.Value);
                    var numP2 = 0.0;
                    if (enumP2.Current.Value.HasValue)
                    {
                        numP2 = enumP2.Current.Value.Value;
                    }
                    p2.Add(numP2);
                    time.Add(timeP1);
                }
            }

            return (p1, p2, time);
        }


        /// <summary>
        /// Appends one value per index pair to the caller's calculatedSeries and stops at the end
        /// of the shorter sequence.
        /// </summary>
        private static void CalculateE(IEnumerable<double> measurementsPressure1, IEnumerable<double> measurementsPressure2, List<double> calculatedSeries, double density, double gravity, double a, double b, double offset, double factor)
        {
            // The divisor is computed once per call; CalculateSeries has already made sure density
            // * gravity is not zero.
            var divisor = factor / (density * gravity);

            using var enumP1 = measurementsPressure1.GetEnumerator();
            using var enumP2 = measurementsPressure2.GetEnumerator();
            while (enumP1.MoveNext() && enumP2.MoveNext())
            {
                var Value = (((enumP1.Current - enumP2.Current) * divisor) + offset);

                calculatedSeries.Add(Value);
            }
        }

        private static void CalculateF(IEnumerable<double> measurementsPressure1, IEnumerable<double> measurementsPressure2, List<double> calculatedSeries, double density, double gravity, double a, double b, double offset, double factor)
        {
            // Negating the divisor means a larger p1 - p2 gives a smaller result, which is then
            // shifted by B plus offset.
            var divisor = (-1.0 * factor) / (density * gravity);
            var plus = b + offset;

            using var enumP1 = measurementsPressure1.GetEnumerator();
            using var enumP2 = measurementsPressure2.GetEnumerator();
            while (enumP1.MoveNext() && enumP2.MoveNext())
            {
                var Value = (((enumP1.Current - enumP2.Current) * divisor) + plus);
                calculatedSeries.Add(Value);
            }
        }

        private static void CalculateG(IEnumerable<double> measurementsPressure1, IEnumerable<double> measurementsPressure2, List<double> calculatedSeries, double density, double gravity, double a, double b, double offset, double factor)
        {
            var divisor = factor / (density * gravity);
            var plus = a - b + offset;

            using var enumP1 = measurementsPressure1.GetEnumerator();
            using var enumP2 = measurementsPressure2.GetEnumerator();
            while (enumP1.MoveNext() && enumP2.MoveNext())
            {
                var Value = (((enumP1.Current - enumP2.Current) * divisor) + plus);

                calculatedSeries.Add(Value);
            }
        }
    }
}
