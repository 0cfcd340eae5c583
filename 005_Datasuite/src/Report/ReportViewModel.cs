/*
 * Carries a chart image path and named report values.
 */
using System.Collections.Generic;

namespace Datasuite.Report
{
    public class ReportViewModel
    {
        public string ChartImagePath { get; set; }

        public IDictionary<string, string> Parameters { get; set; }
    }
}
