/*
 * Converts a file-format record into the program's record. The header properties are copied by
 * reflection, and the custom attributes are copied the same way or replaced by an empty object.
 * Each body measurement becomes one measure point.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Datasuite.Models.DataRecord;
using MitaTix.Shared.Entities.FileFormat;

namespace Datasuite.Mapping
{
    /// <summary>
    /// Builds the program's DataRecord from a record in the file format.
    /// </summary>
    public class DataRecordMapping : IMapping<MeasurementFileFormat, DataRecord>
    {
        public DataRecord Map(MeasurementFileFormat source)
        {
            // Only the properties of the source header's declared type are copied into the new
            // header.
            var header = PropertyCopy.Copy(source.Header, new DataRecordHeader());
            // A record without custom attributes gets an empty object rather than null.
            header.CustomAttributes = source.Header.CustomAttributes == null
                ? new DataRecordCustomAttributes()
                : PropertyCopy.Copy(source.Header.CustomAttributes, new DataRecordCustomAttributes());
            // A null body gives an empty collection.
            return new DataRecord
            {
                Header = header,
                Body = new ObservableCollection<DataRecordMeasurePoint>(
                    (source.Body ?? Enumerable.Empty<Measurements>()).Select(m => new DataRecordMeasurePoint(m.Time, m.Values)))
            };
        }
    }
}
