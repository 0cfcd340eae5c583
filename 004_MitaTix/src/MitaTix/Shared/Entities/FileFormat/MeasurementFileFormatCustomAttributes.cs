namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>The parts of a record the user edits.</summary>
    public class MeasurementFileFormatCustomAttributes
    {
        public string RecordName { get; set; }

        public string RecordNotes { get; set; }
    }
}
