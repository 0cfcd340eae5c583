namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Export service for desktop project.
    /// </summary>
    public class DesktopExportService : ExportService
    {

    }
}
