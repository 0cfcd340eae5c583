/*
 * Derives a duration from a sampling interval, a memory size and a channel count.
 */
using System;

namespace MitaTix.Shared.WaterCalculation.RecordCalculation
{
    public interface IDeviceRecordDuration
    {
        TimeSpan Calculate(TimeSpan interval, int memorySize, int channels);
    }
}
