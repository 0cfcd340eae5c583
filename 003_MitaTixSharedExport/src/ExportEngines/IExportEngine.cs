namespace MitaTix.Shared.Export.ExportEngines
{
    /// <summary>
    /// Writes one export request to the file of its file info.
    /// </summary>
    internal interface IExportEngine
    {
        void CreateAndStore(IExportRequest request, IExportPreferences preferences);
    }
}
