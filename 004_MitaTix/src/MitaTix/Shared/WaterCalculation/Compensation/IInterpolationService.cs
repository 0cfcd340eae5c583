/*
 * Maps a sequence of time and value pairs, where values may be null, onto a given set of target
 * times.
 */
using System;
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public interface IInterpolationService
    {
        IEnumerable<(DateTime time, double? value)> InterpolateMeasurements(IEnumerable<(DateTime time, double? value)> measurements, IEnumerable<DateTime> targetDates);
    }
}
