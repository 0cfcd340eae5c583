namespace MitaTix.Shared.Export.ReportEngines
{
    /// <summary>
    /// Creates a report from a template and stores it at the request's file info.
    /// </summary>
    public interface IReportEngine
    {
        void CreateAndStore(IExportRequest request, IReportTemplateInfo templateInfo, IExportPreferences preferences);
    }
}
