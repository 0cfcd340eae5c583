using System.IO;
using System.Linq;

namespace MitaTix.Shared.Entities.FileFormat
{
    public static class MeasurementFileFormatHelper
    {
        /// <summary>
        /// Id of a record from its device and time span, e.g. "10.2-1234_20240101T000000_20240102T000000";
        /// safe as part of a file name.
        /// </summary>
        public static string GenerateRecordId(MeasurementFileFormatHeader header)
        {
            var id = $"{header.UniqueSerialNumber}_{header.FirstMeasurementUTC:yyyyMMdd'T'HHmmss}_{header.LastMeasurementUTC:yyyyMMdd'T'HHmmss}";
            return ToFileName(id);
        }

        /// <summary>The text with each character a file name may not hold replaced by '_'.</summary>
        internal static string ToFileName(string text)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(text.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
