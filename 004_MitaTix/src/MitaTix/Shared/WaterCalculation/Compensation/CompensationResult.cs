/*
 * Bundles compensation data points with warnings; the constructor creates only the point list, so
 * Warnings stays null until assigned.
 */
using System.Collections.Generic;

namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public class CompensationResult
    {
        public CompensationResult()
        {
            CompensationValues = new List<CompensationDataPoint>();
        }

        public List<CompensationDataPoint> CompensationValues { get; set; }
        public List<CompensationWarning> Warnings { get; set; }

    }
}
