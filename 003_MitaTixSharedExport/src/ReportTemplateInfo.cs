using System;
using MitaTix.Shared.Export.ReportEngines;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Container for information about a report template.
    /// </summary>
    public class ReportTemplateInfo : IReportTemplateInfo
    {
        /// <summary>
        /// Constructor for <see cref="ReportTemplateInfo"/>. 
        /// </summary>
        /// <param name="reportType">Type of the report.</param>
        /// <param name="templateFilePath">The path to the template file.</param>
        public ReportTemplateInfo(ReportType reportType, string templateFilePath)
        {
            // The template path is not checked here. ExportService.Report verifies it with
            // File.Exists, and ReportType selects the engine through ReportHelper.
            ReportType = reportType;
            TemplateFilePath = templateFilePath;
        }

        /// <inheritdoc />
        public ReportType ReportType { get; set; }

        /// <inheritdoc />
        public string TemplateFilePath { get; set; }

    }
}
