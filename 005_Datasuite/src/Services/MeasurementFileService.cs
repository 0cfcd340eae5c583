/*
 * Stores measurement records as UTF-16 JSON files in the configured save folder and reads them
 * back, either raw or mapped into DataRecord objects through the injected mapper. Records are
 * located by id through FindRecordFile, which checks candidate files by parsing only the header
 * text cut from the leading chunks, and falls back to a full parse. The update methods read the
 * stored file, replace one header section and truncate-rewrite the file. New records are only
 * written to files that do not exist yet. Folder loading runs in the background and adds its
 * results on the application dispatcher.
 */
using Datasuite.Mapping;
using Datasuite.Models.DataRecord;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using MitaTix.Shared.Entities.FileFormat;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Datasuite.Services
{
    public class MeasurementFileService : IMeasurementFileService
    {
        /// <summary>
        /// Turns the parsed file format into the DataRecord model returned by ReadFile, ReadRecord
        /// and folder loading.
        /// </summary>
        private readonly IMapping<MeasurementFileFormat, DataRecord> _mapper;
        private readonly INotificationService _notificationService;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MeasurementFileService(IMapping<MeasurementFileFormat, DataRecord> mapper, INotificationService notificationService)
        {
            _mapper = mapper;
            _notificationService = notificationService;
        }

        public DataRecord ReadFile(string filePath)
        {
            var measurementFileFormat = ReadFileKolibriFormat(filePath);
            return _mapper.Map(measurementFileFormat);
        }

        public MeasurementFileFormat ReadFileKolibriFormat(string filePath)
        {
            return DeserializeContent(File.ReadAllText(filePath));
        }

        /// <summary>
        /// Any failure, including a missing file or an unreadable folder, yields an empty
        /// DataRecord and a debug log entry instead of an exception.
        /// </summary>
        public DataRecord ReadRecord(string recordId)
        {
            try
            {
                return ReadFile(FindRecordFile(recordId));
            }
            catch (Exception e)
            {
                Logger.Debug(e, $"File not found for record {recordId}");
                return new DataRecord();
            }
        }

        /// <summary>
        /// Returns at once while a background task fills the collection, so callers cannot wait on
        /// it. Because files are parsed in parallel, records arrive in no fixed order.
        /// </summary>
        public void ReadRecordsInFolder(string folderPath, ObservableCollection<DataRecord> dataRecords, CancellationToken cancellationToken = default)
        {
            Task.Run(() =>
            {
                // Creating a missing folder lets the enumeration below run and simply find no
                // files.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                var po = new ParallelOptions {CancellationToken = cancellationToken};
                Parallel.ForEach(Directory.EnumerateFiles(folderPath, "*.json"), po, file =>
                {
                    po.CancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        var fileString = File.ReadAllText(file);
                        var rec = _mapper.Map(DeserializeContent(fileString));
                        // Checked again after the parse, but inside the try, so a cancellation
                        // here is logged and that record is skipped.
                        po.CancellationToken.ThrowIfCancellationRequested();
                        // Collection changes are marshalled onto the application dispatcher thread
                        // instead of being made from the parallel workers.
                        Application.Current.Dispatcher.Invoke(() => dataRecords.Add(rec));
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, $"Could not add file ({file}) in folder: {folderPath} ");
                    }
                });
            }, cancellationToken);
        }

        public void WriteToFile(MeasurementFileFormat obj)
        {
            // The record id is put in the file name so that the fast name-based pass in
            // FindRecordFile can find the file.
            var filename = "Kolibri_" + obj.Header.RecordId;
            var serialize = JsonConvert.SerializeObject(obj);
            WriteJsonToFile(
                Path.Combine(Settings.Default.SaveRecordPath, filename + ".json"),
                serialize);
        }

        /// <summary>
        /// Only the custom attributes are taken from the argument; the rest of the stored file is
        /// kept. If no file matches, the empty path makes the read throw to the caller.
        /// </summary>
        public void UpdateCustomAttributes(MeasurementFileFormat record)
        {
            var filePath = FindRecordFile(record.Header.RecordId);
            var content = File.ReadAllText(filePath);
            var fileKolibriFormat = DeserializeContent(content);
            fileKolibriFormat.Header.CustomAttributes = record.Header.CustomAttributes;
            WriteJsonToExistingFile(filePath, fileKolibriFormat);
        }

        public void UpdateChannelCalculations(MeasurementFileFormat record)
        {
            var filePath = FindRecordFile(record.Header.RecordId);
            var content = File.ReadAllText(filePath);
            var fileKolibriFormat = DeserializeContent(content);
            fileKolibriFormat.Header.ChannelCalculations = record.Header.ChannelCalculations;
            WriteJsonToExistingFile(filePath, fileKolibriFormat);
        }

        public void RemoveFile(string recordId)
        {
            if (string.IsNullOrWhiteSpace(recordId))
                return;
            string filePath = FindRecordFile(recordId);
            // FindRecordFile returns an empty string when no file holds this id.
            if (filePath != String.Empty)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    Logger.Error(e, $"Could not delete file of record {recordId}, Filepath: {filePath} ");
                }
            }
            else
            {
                Logger.Warn($"Could not find file of record {recordId}, Filepath: {filePath} ");
            }
        }

        /// <summary>
        /// The Select is lazy, so every enumeration of the result reads the files again. A file
        /// whose id cannot be read gives an empty string rather than an exception.
        /// </summary>
        public IEnumerable<string> ReadAllRecordIds()
        {
            IEnumerable<string> recordIds = new List<string>();
            try
            {
                recordIds = Directory.EnumerateFiles(Settings.Default.SaveRecordPath, "*.json").Select(ReadRecordIdFromFile);
            }
            catch (IOException e)
            {
                Logger.Error(e, "Exception when Reading records");
                _notificationService.ShowError(Resources.Notification_ErrorWhileReadingLocalRecords);
            }

            return recordIds;
        }

        private static MeasurementFileFormat DeserializeContent(string content) => 
            JsonConvert.DeserializeObject<MeasurementFileFormat>(content, new CalculationParameterJsonConverter());

        private static void WriteJsonToExistingFile(string file, MeasurementFileFormat fileRecord)
        {
            // Truncate requires the file to exist already and empties it before the new JSON is
            // written.
            using (var fs = new FileStream(file, FileMode.Truncate, FileAccess.Write, FileShare.None))
            {
                using (var sw = new StreamWriter(fs, Encoding.Unicode))
                {
                    sw.Write(JsonConvert.SerializeObject(fileRecord));
                }
            }
        }

        private static void WriteJsonToFile(string filePath, string content)
        {
            // CreateNew throws if the file already exists, so an existing record is never
            // overwritten by this path.
            using (var fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                using (var sw = new StreamWriter(fs, Encoding.Unicode))
                {
                    sw.Write(content);
                }
            }
        }

        /// <summary>
        /// Reads raw bytes and decodes each chunk as UTF-16. An even chunk size such as 1000 bytes,
        /// which is 500 characters, keeps code units from being split across chunks.
        /// </summary>
        private static IEnumerable<string> ReadFileByChunks(int chunkSize, string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                byte[] buffer = new byte[chunkSize];
                int currentRead;
                while ((currentRead = fs.Read(buffer, 0, chunkSize)) > 0)
                {
                    yield return Encoding.Unicode.GetString(buffer, 0, currentRead);
                }
            }
        }

        /// <summary>
        /// Avoids parsing the whole body by growing the text chunk by chunk until "Body": appears.
        /// This relies on the Header property coming before Body in the text.
        /// </summary>
        private static MeasurementFileFormatHeader ReadHeader(string file)
        {
            StringBuilder content = new StringBuilder();
            foreach (string c in ReadFileByChunks(1000, file))
            {
                content.Append(c);
                string currentContent = content.ToString();
                int indexOfBodyStart;
                if ((indexOfBodyStart = currentContent.IndexOf("\"Body\":", StringComparison.CurrentCulture)) >= 0)
                {
                    int indexOfHeaderStart = currentContent.IndexOf("\"Header\":", StringComparison.CurrentCulture);
                    // Takes the text between "Header": and "Body":, for example
                    // {"Header":{"RecordId":"a"},"Body": becomes {"RecordId":"a"} once whitespace
                    // and the trailing comma are trimmed.
                    string rawHeader = currentContent.Substring(indexOfHeaderStart + "\"Header\":".Length, indexOfBodyStart - indexOfHeaderStart - "\"Header\":".Length).Trim().TrimEnd(',');
                    try
                    {
                        var header = JsonConvert.DeserializeObject<MeasurementFileFormatHeader>(rawHeader);
                        return header;
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e,$"Parsing the Header of Record {file} threw and Exception");
                        return null;
                    }
                    
                }
            }
            // Reached when no "Body": marker is found in the whole file; the caller then falls
            // back to a full parse.
            return null;
        }

        private static string ReadRecordIdFromFile(string file)
        {
            string recordId = string.Empty;
            try
            {
                var header = ReadHeader(file);
                if (header != null)
                {
                    recordId = header.RecordId;
                }
                else
                {
                    // Full deserialization is the slow fallback for files whose header could not
                    // be cut out.
                    var content = File.ReadAllText(file);
                    MeasurementFileFormat measurementFileFormat = DeserializeContent(content);
                    recordId = measurementFileFormat.Header.RecordId;
                }
            }
            catch (Exception e)
            {
                // A file that fails here yields an empty id and does not stop the caller's scan.
                Logger.Warn(e, $"Could not read RecordId from file: {file}");
            }

            return recordId;
        }

        /// <summary>
        /// Returns the first file whose stored header id equals recordId, or an empty string.
        /// Exceptions from enumerating the save folder reach the caller.
        /// </summary>
        private static string FindRecordFile(string recordId)
        {
            var filePath = string.Empty;

            // Fast search among the files whose name contains the RecordId
            foreach (string file in Directory.EnumerateFiles(Settings.Default.SaveRecordPath, "*.json")
                .Where(x => x.Contains(recordId)))
            {
                if (ReadRecordIdFromFile(file) == recordId)
                {
                    filePath = file;
                    break;
                }
            }

            // Fallback to slower search through all record files
            if (string.IsNullOrWhiteSpace(filePath))
            {
                // This runs only when no file with the id in its name matched, for example after a
                // file was renamed.
                foreach (string file in Directory.EnumerateFiles(Settings.Default.SaveRecordPath, "*.json"))
                {

                    if (ReadRecordIdFromFile(file) == recordId)
                    {
                        filePath = file;
                        break;
                    }
                }
            }

            return filePath;
        }
    }
}
