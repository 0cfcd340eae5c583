/*
 * Marks in a record header what created the record.
 */
namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>What created a record.</summary>
    public enum Origin
    {
        Unknown = 0,
        KolibriDesktop = 1,
        KolibriDesktopLiveMeasurement = 2
    }
}
