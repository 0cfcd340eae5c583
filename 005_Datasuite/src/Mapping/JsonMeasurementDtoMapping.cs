/*
 * Converts the program's record back into the file format for writing. Header and attribute
 * properties are copied by reflection, and each measure point becomes one measurement.
 */
using System.Linq;
using Datasuite.Models.DataRecord;
using MitaTix.Shared.Entities.FileFormat;

namespace Datasuite.Mapping
{
    /// <summary>
    /// Builds the file format of a DataRecord, as it is written to a JSON record file.
    /// </summary>
    public class JsonMeasurementDtoMapping : IMapping<DataRecord, MeasurementFileFormat>
    {
        public MeasurementFileFormat Map(DataRecord source)
        {
            // The explicit type arguments copy only the file-format header's properties, so
            // anything the program's header adds is left out.
            var header = PropertyCopy.Copy<MeasurementFileFormatHeader, MeasurementFileFormatHeader>(source.Header, new MeasurementFileFormatHeader());
            // Unlike the reverse mapping, missing attributes stay null here.
            header.CustomAttributes = source.Header.CustomAttributes == null
                ? null
                : PropertyCopy.Copy<MeasurementFileFormatCustomAttributes, MeasurementFileFormatCustomAttributes>(
                    source.Header.CustomAttributes, new MeasurementFileFormatCustomAttributes());
            // Each measure point becomes one measurement with its time and values, in the same
            // order.
            return new MeasurementFileFormat
            {
                Header = header,
                Body = source.Body.Select(p => new Measurements { Time = p.Time, Values = p.Values }).ToList()
            };
        }
    }
}
