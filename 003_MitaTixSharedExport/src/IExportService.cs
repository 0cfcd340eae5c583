using System.Collections.Generic;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Writes measurements to export files and reports.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Exports one measurement and returns the full path of the written file.
        /// </summary>
        string Export(IExportRequest request, IExportPreferences preferences);

        /// <summary>
        /// Exports each measurement to its own file and returns the written paths in order.
        /// </summary>
        List<string> Export(IEnumerable<IExportRequest> requests, IExportPreferences preferences);

        /// <summary>
        /// Exports the measurements into one archive and returns its full path.
        /// </summary>
        string ExportArchive(IEnumerable<IExportRequest> requests, IExportFileInfo archiveFileInfo, IExportPreferences preferences);

        /// <summary>
        /// Creates a report of one measurement from a template and returns the full path of the written file.
        /// </summary>
        string Report(IExportRequest request, IReportTemplateInfo templateInfo, IExportPreferences preferences);

        /// <summary>
        /// Creates one report per measurement and returns the written paths in order.
        /// </summary>
        List<string> Report(IEnumerable<IExportRequest> requests, IReportTemplateInfo templateInfo, IExportPreferences preferences);

        /// <summary>
        /// Creates the reports of the measurements into one archive and returns its full path.
        /// </summary>
        string ReportArchive(IEnumerable<IExportRequest> requests, IExportFileInfo archiveFileInfo, IReportTemplateInfo templateInfo, IExportPreferences preferences);
    }
}
