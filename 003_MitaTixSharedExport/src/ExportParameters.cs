namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Parameters of the removed export methods, kept for their obsolete signatures.
    /// </summary>
    public class ExportParameters
    {
    }
}
