using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public class InterpolationService : IInterpolationService
    {
        /// <summary>
        /// PCHIP over non-null values, with the x axis in milliseconds. It does not overshoot
        /// between known points. Measurements must be in ascending time. One result is returned per
        /// target date, in target order.
        /// </summary>
        public IEnumerable<(DateTime time, double? value)> InterpolateMeasurements(IEnumerable<(DateTime time, double? value)> measurements, IEnumerable<DateTime> targetDates)
        {
            var measurementsNotNull = measurements.Where(x => x.value.HasValue).ToList();

            var times = measurementsNotNull.Select(m => m.time.Ticks / 10000.0).ToArray();
            var values = measurementsNotNull.Select(m => m.value.GetValueOrDefault()).ToArray();
            // PCHIP needs three points and a line two; with fewer, every date falls on one of
            // the ends below.
            var model = times.Length >= 3 ? CubicSpline.InterpolatePchip(times, values) : times.Length == 2 ? LinearSpline.Interpolate(times, values) : (IInterpolation)null;

            var result = new List<(DateTime time, double? value)>();

            var firstKnownMeasurement = measurementsNotNull.FirstOrDefault();
            var lastKnownMeasurement = measurementsNotNull.LastOrDefault();
            foreach (var date in targetDates)
            {
                double? value;
                // At or beyond either end, the nearest known value is returned unchanged and
                // nothing is extrapolated.
                if (date.CompareTo(firstKnownMeasurement.time) <= 0)
                {
                    // Get constant for all desired values left of all known values.
                    value = firstKnownMeasurement.value;
                }
                else if (date.CompareTo(lastKnownMeasurement.time) >= 0)
                {
                    // Get constant for all desired values right of all known values.
                    value = lastKnownMeasurement.value;
                }
                else
                {
                    value = model.Interpolate(date.Ticks / 10000.0);
                }

                result.Add((date, value));
            }

            return result;
        }
    }
}
