namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Export service for Cloud project.
    /// </summary>
    public class CloudExportService : ExportService
    {

    }
}
