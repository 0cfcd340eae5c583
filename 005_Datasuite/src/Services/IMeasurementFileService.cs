/*
 * Declares the store for records, which reads files or records by id into DataRecord or
 * MeasurementFileFormat. Writes and updates take the MeasurementFileFormat form, and records are
 * removed by id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Datasuite.Models.DataRecord;
using MitaTix.Shared.Entities.FileFormat;

namespace Datasuite.Services
{
    /// <summary>
    /// Keeps the records as JSON files in the record folder.
    /// </summary>
    public interface IMeasurementFileService
    {
        DataRecord ReadFile(string filePath);
        MeasurementFileFormat ReadFileKolibriFormat(string filePath);
        DataRecord ReadRecord(string recordId);
        /// <summary>
        /// Fills the caller's collection in place rather than returning a new one. The token
        /// defaults to none, so a caller that cannot cancel may leave it out.
        /// </summary>
        void ReadRecordsInFolder(string folderPath, ObservableCollection<DataRecord> dataRecords, CancellationToken cancellationToken = default);
        void WriteToFile(MeasurementFileFormat obj);
        void UpdateCustomAttributes(MeasurementFileFormat record);
        void UpdateChannelCalculations(MeasurementFileFormat record);
        void RemoveFile(string recordId);
        /// <summary>
        /// ImportService.ImportFiles loads these ids into a HashSet and skips any imported record
        /// whose id is already present.
        /// </summary>
        IEnumerable<string> ReadAllRecordIds();
    }
}
