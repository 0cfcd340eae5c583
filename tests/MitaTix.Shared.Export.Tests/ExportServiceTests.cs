/*
 * Exports demo records with ExportService to CSV, Excel, AquaInfo, Hydras, JSON and ZIP, then
 * checks the files written. xUnit builds a new instance for each test, so each test gets its own
 * temp folder, deleted with its contents in Dispose, and a fresh ExportPreferences that it may
 * change. The constructor sets the invariant culture on the test thread, so number text in the
 * expected lines does not depend on the machine. The expected lines show P1 and T columns from a
 * device named LEO-5, the zone Europe/Zurich and rows 10 s apart from 14:05:09 UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using ClosedXML.Excel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.Export.Exceptions;
using Newtonsoft.Json;
using Xunit;

namespace MitaTix.Shared.Export.Tests
{
    public class ExportServiceTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name keeps each instance's folder separate.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ExportService _service = new ExportService();
        private readonly ExportPreferences _preferences = new ExportPreferences();

        public ExportServiceTests()
        {
            // The Excel culture test checks that this value is still in place after an export.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Builds a request for the instance folder, where name is the file name without its
        /// extension.
        /// </summary>
        private ExportRequest Request(MeasurementFileFormat record, Filetype fileType, string name = "rec") =>
            new ExportRequest(new ExportFileInfo(_folder, name, fileType), record);

        [Fact]
        public void Csv_WritesOneLinePerTimeWithLocalAndUtcTimesAndUniqueNames()
        {
            // ':' is not kept in the file name and becomes '_'.
            var path = _service.Export(Request(Records.Record(new[] { 0.98765, 1.5 }), Filetype.Csv, "a:b"), _preferences);
            // A second export under the same name gets " (1)" appended instead of overwriting the
            // first file.
            var second = _service.Export(Request(Records.Record(new[] { 1.0 }), Filetype.Csv, "a:b"), _preferences);

            Assert.Equal(Path.Combine(_folder, "a_b.csv"), path);
            Assert.Equal(Path.Combine(_folder, "a_b (1).csv"), second);
            // A backslash is replaced as well, so the name cannot point into a subfolder.
            Assert.Equal(Path.Combine(_folder, "c_d.csv"), _service.Export(Request(Records.Record(new[] { 1.0 }), Filetype.Csv, "c\\d"), _preferences));
            // Local time uses the record's zone, UTC+1 here, and the UTC time ends with Z. The
            // second row has no T value, so its line ends with an empty field.
            Assert.Equal(new[]
            {
                "No;Time (Europe/Zurich);Time (UTC);P1 [bar] - LEO-5;T [°C] - LEO-5",
                "1;2024-03-05 15:05:09.000;2024-03-05T14:05:09.000Z;0.98765;12.5",
                "2;2024-03-05 15:05:19.000;2024-03-05T14:05:19.000Z;1.5;"
            }, File.ReadAllLines(path));
        }

        [Fact]
        public void Csv_RoundsValuesToTheDecimalsSetForTheirUnitType()
        {
            // Only Pressure is limited, and T keeps 12.5 because it has no entry.
            _preferences.DecimalPlaces = new Dictionary<UnitType, int> { { UnitType.Pressure, 2 } };

            var path = _service.Export(Request(Records.Record(new[] { 0.123456789 }), Filetype.Csv), _preferences);

            // 0.123456789 rounded to 2 places is 0.12.
            Assert.Equal("1;2024-03-05 15:05:09.000;2024-03-05T14:05:09.000Z;0.12;12.5", File.ReadAllLines(path)[1]);
        }

        [Fact]
        public void Excel_WritesInfoBlockStyledDataAndCalculationSheet()
        {
            var record = Records.Record(new[] { 0.2, 0.3, 0.4 });
            // Adds a water-level calculation, which shows up as column F and on the settings
            // sheet.
            record.Header.ChannelCalculations.Add(Records.WaterLevel());

            var path = _service.Export(Request(record, Filetype.Excel), _preferences);

            using (var book = new XLWorkbook(path))
            {
                var data = book.Worksheet("Data");
                // Column D holds the device name in row 6, the type in row 8 and the comment in
                // row 9. Row 10 holds the channel headers, with the unit on a second line.
                Assert.Equal("LEO-5", data.Cell("D6").GetString());
                Assert.Equal("LEO 5 (30.1)", data.Cell("D8").GetString());
                Assert.Equal("Well 7", data.Cell("D9").GetString());
                Assert.Equal("P1\n[bar]", data.Cell("D10").GetString());
                // Data starts at row 11, with local time in B, UTC in C and the first value in D.
                Assert.Equal(0.2, data.Cell("D11").GetDouble());
                Assert.Equal(new DateTime(2024, 3, 5, 15, 5, 9), data.Cell("B11").GetDateTime());
                Assert.Equal(new DateTime(2024, 3, 5, 14, 5, 9), data.Cell("C11").GetDateTime());
                Assert.Equal(2.04, data.Cell("F11").GetDouble(), 2);
                // The calculation column's comment sits on its header; the data style ends with the data.
                Assert.True(data.Cell("F10").HasComment);
                Assert.False(data.Cell("F7").HasComment);
                // Three values fill rows 11 to 13, so row 13 is the last styled row and row 14 is
                // plain.
                Assert.Equal(XLFillPatternValues.Solid, data.Cell("A13").Style.Fill.PatternType);
                Assert.Equal(XLFillPatternValues.None, data.Cell("A14").Style.Fill.PatternType);

                var settings = book.Worksheet("Calculation Settings");
                // The settings sheet describes the calculation from row 5, with its input channel
                // P1 in C6.
                Assert.StartsWith("WaterLevel - using mH20 E", settings.Cell("A5").GetString());
                Assert.Equal("P1", settings.Cell("C6").GetString());
            }
        }

        [Fact]
        public void Excel_LeavesTheCallersCultureAsItWas()
        {
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            // A German number culture is requested for the workbook only.
            _preferences.NumbersFormatCulture = new CultureInfo("de-DE");

            _service.Export(Request(Records.Record(new[] { 0.5 }), Filetype.Excel), _preferences);

            // After the export, the thread culture is still the invariant one set in the
            // constructor, and the UI culture is unchanged.
            Assert.Equal(CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentCulture);
            Assert.Equal(uiCulture, Thread.CurrentThread.CurrentUICulture);
        }

        [Fact]
        public void AquaInfo_WritesDeviceDateAndTimeColumns()
        {
            var path = _service.Export(Request(Records.Record(new[] { 0.98765 }), Filetype.AquaInfo), _preferences);

            // The device name fills MEST_ID, the date is written as dd.MM.yyyy and the time is
            // local.
            Assert.Equal(new[] { "MEST_ID;date;time;P1;T", "LEO-5;05.03.2024;15:05:09;0.98765;12.5" }, File.ReadAllLines(path));
        }

        [Fact]
        public void Hydras_WritesOneFilePerChannelInUtcPlusOneAndKeepsTheRecordsZone()
        {
            var record = Records.Record(new[] { 0.98765, 1.5 });
            // A different zone on the record checks that the Hydras output ignores it and that the
            // export leaves the header as it was set.
            record.Header.IanaTimeZoneName = "America/New_York";

            var path = _service.Export(Request(record, Filetype.Hydras), _preferences);

            Assert.Equal("America/New_York", record.Header.IanaTimeZoneName);
            using (var zip = ZipFile.OpenRead(path))
            {
                // Entry names carry today's date, so the expected name is built the same way.
                var entry = zip.GetEntry($"rec-T-{DateTime.Today:dd.MM.yyyy}.txt");
                // There is one entry per channel, P1 and T.
                Assert.Equal(2, zip.Entries.Count);
                using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
                {
                    Assert.Equal("<STATION>LEO-5</STATION><SENSOR>T</SENSOR>", reader.ReadLine());
                    // 15:05:09 is 14:05:09 UTC plus one hour, not New York time. The second row
                    // has no T value, so only one data line follows.
                    Assert.Equal("05.03.2024\t15:05:09\t12.5", reader.ReadLine());
                    Assert.Null(reader.ReadLine());
                }
            }
        }

        [Fact]
        public void Json_WritesTheWholeRecordReadableByTheRecordStore()
        {
            var record = Records.Record(new[] { 0.98765, 1.5 });
            record.Header.ChannelCalculations.Add(Records.Poleni());

            var path = _service.Export(Request(record, Filetype.GarvizaMeasurementFileFormat), _preferences);
            // The file is read back with CalculationParameterJsonConverter, which the calculation
            // parameters need.
            var read = JsonConvert.DeserializeObject<MeasurementFileFormat>(File.ReadAllText(path), new CalculationParameterJsonConverter());

            Assert.Equal(".json", Path.GetExtension(path));
            Assert.Equal("LEO-5", read.Header.DeviceName);
            // The second row keeps T as null.
            Assert.Equal(new double?[] { 1.5, null }, read.Body[1].Values);
            // Parameters are stored as text, here FormWidth as "1.5".
            Assert.Equal("1.5", read.Header.ChannelCalculations.Single().CalculationParameters[Entities.Calculations.CalculationParameter.FormWidth]);
        }

        [Fact]
        public void ExportArchive_ZipsOneFilePerRecordAndKeepsDotsInTheArchiveName()
        {
            var requests = new[] { Request(Records.Record(new[] { 1.0 }), Filetype.Csv, "a"), Request(Records.Record(new[] { 2.0 }), Filetype.Csv, "b") };

            // ".2024" is not taken as an extension, and .zip is appended to the whole name.
            var path = _service.ExportArchive(requests, new ExportFileInfo(_folder, "pack.2024", Filetype.Zip), _preferences);

            Assert.Equal(Path.Combine(_folder, "pack.2024.zip"), path);
            // No folder named after the archive is left beside it.
            Assert.False(Directory.Exists(Path.Combine(_folder, "pack.2024")));
            using (var zip = ZipFile.OpenRead(path))
            {
                // The names are sorted because the order of the entries is not being checked.
                Assert.Equal(new[] { "a.csv", "b.csv" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void Export_RejectsUnknownTypesMissingFoldersAndUnwritableFiles()
        {
            // Png is not an export type for records, so the export throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => _service.Export(Request(Records.Record(new[] { 1.0 }), Filetype.Png), _preferences));

            var missing = new ExportRequest(new ExportFileInfo(Path.Combine(_folder, "missing"), "rec", Filetype.Csv), Records.Record(new[] { 1.0 }));
            // Assert.Throws requires exactly this type, not a subclass of it.
            Assert.Throws<ArgumentException>(() => _service.Export(missing, _preferences));

            // A folder where the workbook should go cannot be written.
            Directory.CreateDirectory(Path.Combine(_folder, "rec.xlsx"));
            // The underlying error is kept as InnerException.
            var failure = Assert.Throws<ExportFailedException>(() => _service.Export(Request(Records.Record(new[] { 1.0 }), Filetype.Excel), _preferences));
            Assert.NotNull(failure.InnerException);
        }
    }
}
