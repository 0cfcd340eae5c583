/*
 * Holds one compensation sample: its time plus a Baro and a CompensatedBaro value, each nullable
 * so either can be missing.
 */
using System;

namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public class CompensationDataPoint
    {
        public CompensationDataPoint(DateTime time, double? baro, double? compensatedBaro)
        {
            Time = time;
            Baro = baro;
            CompensatedBaro = compensatedBaro;
        }

        public DateTime Time { get; set; }
        public double? Baro { get; set; }
        public double? CompensatedBaro { get; set; }
        }
}
