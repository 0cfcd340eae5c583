namespace MitaTix.Shared.Export.ReportEngines
{
    /// <summary>
    /// The kinds of report that <see cref="ReportHelper"/> has an engine for.
    /// </summary>
    public enum ReportType
    {
        OverflowSummary
    }
}
