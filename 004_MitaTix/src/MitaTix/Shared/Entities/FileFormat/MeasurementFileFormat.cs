using System.Collections.Generic;

namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>
    /// One record as stored in a .json file: the header, then the rows in time order. Column i of
    /// every row belongs to Header.MeasurementDefinitionsInBody[i]. Header is written before Body,
    /// so a reader can take the header alone from the start of the file.
    /// </summary>
    public class MeasurementFileFormat
    {
        public MeasurementFileFormatHeader Header { get; set; }

        public List<Measurements> Body { get; set; } = new List<Measurements>();
    }
}
