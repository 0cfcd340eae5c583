/*
 * Each test gets a fresh temp folder that the constructor sets as SaveRecordPath and Dispose
 * deletes again. Records come from the Record helper with two definitions and two points, and are
 * written through MeasurementFileService and read back by id. The import test runs ImportService
 * over one JSON file given twice, an unknown .dx5 file and broken JSON. The mapping test converts
 * a record to DataRecord and back and compares the serialized JSON.
 */
using System;
using System.IO;
using System.Linq;
using Datasuite.Mapping;
using Datasuite.Models.DataRecord;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.ViewModels.Dialogs;
using MitaTix.Shared.Entities.FileFormat;
using Newtonsoft.Json;
using Xunit;

namespace Datasuite.Tests
{
    /// <summary>
    /// Record files in the record folder: written, found by id, changed, imported and removed.
    /// These tests change the record folder setting, so they run one after the other.
    /// </summary>
    [Collection("Settings")]
    public class RecordFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own GUID-named root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "DatasuiteTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Computed on every use and always the Records subfolder of the root.
        /// </summary>
        private string _folder => Path.Combine(_root, "Records");
        private readonly MeasurementFileService _service = new MeasurementFileService(new DataRecordMapping(), null);

        public RecordFilesTests()
        {
            // Creating the Records folder also creates the root above it.
            Directory.CreateDirectory(_folder);
            // Set before any test body runs, so each write below lands in this test's own folder.
            Settings.Default.SaveRecordPath = _folder;
        }

        /// <summary>
        /// The recursive delete removes the records and any import source files under the root.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Builds a record with body definitions 1 and 4 and two UTC points a minute apart, the
        /// second with a null first value. It is internal static so other test classes can build
        /// the same record.
        /// </summary>
        internal static MeasurementFileFormat Record(string id, string name) => new MeasurementFileFormat
        {
            Header = new MeasurementFileFormatHeader
            {
                RecordId = id,
                DeviceName = "Well",
                MeasurementDefinitionsInBody = new[] { 1, 4 },
                CustomAttributes = new MeasurementFileFormatCustomAttributes { RecordName = name }
            },
            Body =
            {
                new Measurements { Time = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc), Values = new double?[] { 1.25, 8.5 } },
                new Measurements { Time = new DateTime(2024, 5, 1, 12, 1, 0, DateTimeKind.Utc), Values = new double?[] { null, 8.75 } }
            }
        };

        [Fact]
        public void RecordsWrittenToTheFolderAreReadBackChangedAndRemoved()
        {
            _service.WriteToFile(Record("20240501-1", "First"));
            _service.WriteToFile(Record("20240501-2", "Second"));

            // Sorted here, so the check does not depend on the order in which the service lists
            // the ids.
            Assert.Equal(new[] { "20240501-1", "20240501-2" }, _service.ReadAllRecordIds().OrderBy(x => x));
            var read = _service.ReadRecord("20240501-2");
            Assert.Equal("Second", read.Header.CustomAttributes.RecordName);
            // The null entry must survive the round trip as null, not as zero or NaN.
            Assert.Equal(new double?[] { null, 8.75 }, read.Body[1].Values);

            read.Header.CustomAttributes.RecordName = "Renamed";
            // UpdateCustomAttributes takes the JSON form, so the changed record is mapped back
            // before the call.
            _service.UpdateCustomAttributes(new JsonMeasurementDtoMapping().Map(read));
            Assert.Equal("Renamed", _service.ReadRecord("20240501-2").Header.CustomAttributes.RecordName);

            _service.RemoveFile("20240501-1");
            Assert.Equal(new[] { "20240501-2" }, _service.ReadAllRecordIds());
            // Reading a removed id gives a record whose RecordId is null instead of throwing.
            Assert.Null(_service.ReadRecord("20240501-1").Header.RecordId);
        }

        [Fact]
        public void SavingNeverOverwritesAStoredRecord()
        {
            _service.WriteToFile(Record("20240501-1", "First"));
            // A second write with an id already stored throws IOException, and the check below
            // confirms the first record's name is unchanged.
            Assert.Throws<IOException>(() => _service.WriteToFile(Record("20240501-1", "Other")));
            Assert.Equal("First", _service.ReadRecord("20240501-1").Header.CustomAttributes.RecordName);
        }

        [Fact]
        public void ImportCopiesNewJsonRecordsAndReportsExistingAndUnknownFiles()
        {
            var source = Path.Combine(_root, "import.json");
            File.WriteAllText(source, JsonConvert.SerializeObject(Record("20240601-7", "Imported")));
            var dx5 = Path.Combine(_root, "old.dx5");
            File.WriteAllText(dx5, "?");
            var broken = Path.Combine(_root, "broken.json");
            File.WriteAllText(broken, "{ not json");
            // TotalFiles matches the four paths passed below, the duplicate counted twice.
            var summary = new ImportSummaryDialogViewModel { TotalFiles = 4 };

            // The first copy of the JSON file is imported. The second is listed as existing, and
            // the .dx5 and broken files go to FilesFailed in the order given.
            new ImportService(_service).ImportFiles(new[] { source, source, dx5, broken }, summary);

            Assert.Equal("Imported", _service.ReadRecord("20240601-7").Header.CustomAttributes.RecordName);
            Assert.Equal(new[] { source }, summary.FilesSucceeded);
            Assert.Equal(new[] { source }, summary.FilesExisting);
            Assert.Equal(new[] { dx5, broken }, summary.FilesFailed.Keys);
        }

        [Fact]
        public void MappingsCarryHeaderNameAndBodyBothWays()
        {
            // The declared DataRecord type shows that the mapping yields the application's record
            // type, not the file format.
            DataRecord record = new DataRecordMapping().Map(Record("20240501-1", "Pump"));

            Assert.Equal("Pump", record.Header.CustomAttributes.RecordName);
            // AmountOfChannels follows the two definitions in the header.
            Assert.Equal(2, record.AmountOfChannels);
            // Code that holds the record as the file format (such as the export file name) sees the same header.
            Assert.Equal("Pump", ((MeasurementFileFormat)record).Header.CustomAttributes.RecordName);

            // Mapping back must serialize to exactly the JSON of a freshly built record, so no
            // header field or value is lost either way.
            var back = new JsonMeasurementDtoMapping().Map(record);
            Assert.Equal(JsonConvert.SerializeObject(Record("20240501-1", "Pump")), JsonConvert.SerializeObject(back));
        }
    }
}
