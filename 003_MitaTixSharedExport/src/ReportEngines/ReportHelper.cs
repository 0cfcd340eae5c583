using MitaTix.Shared.Export.ReportEngines.OverflowSummary;
using System;

namespace MitaTix.Shared.Export.ReportEngines
{
    /// <summary>
    /// <see cref="ReportHelper"/> provides common functions independent of a particular <see cref="ReportType"/>.
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>
        /// Gets the report engine with lookup by <see cref="ReportType"/>.
        /// </summary>
        /// <param name="type">Type of the report to find the report engine for.</param>
        /// <returns>Returns the IReportEngine with the given type.</returns>
        public static IReportEngine GetReportEngine(ReportType type)
        {
            // A new engine is created per call. Only OverflowSummary is supported; any other
            // ReportType throws ArgumentOutOfRangeException, which ExportService.Report passes on
            // unwrapped.
            switch (type)
            {
                case ReportType.OverflowSummary:
                    return new OverflowSummaryEngine();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
