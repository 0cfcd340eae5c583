namespace Datasuite.Report
{
    /// <summary>
    /// Writes the chart report of records as a Word document and returns its path.
    /// </summary>
    public interface IReportService
    {
        string Report(ReportParameters parameters);
    }
}
