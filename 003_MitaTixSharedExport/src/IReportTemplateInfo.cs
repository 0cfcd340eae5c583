using MitaTix.Shared.Export.ReportEngines;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Information about a report template.
    /// </summary>
    public interface IReportTemplateInfo
    {
        /// <summary>
        /// Type of the report, which selects the report engine.
        /// </summary>
        ReportType ReportType { get; set; }

        /// <summary>
        /// The path to the template file.
        /// </summary>
        string TemplateFilePath { get; set; }
    }
}
