/*
 * Validates export and report requests, gives each output file a name that is not yet taken, and
 * passes the work to a file-type export engine or a report-type report engine. The single-request
 * methods check their inputs, rewrite the request's file name in place and return the final full
 * path. The list methods call them one request at a time. The archive methods first create a fresh
 * folder, point every request at it, zip the folder to a file beside it and delete the folder.
 */
using Syncfusion.XlsIO;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.Export.ExportEngines;
using MitaTix.Shared.Export.ReportEngines;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Export service for platform independent usable export methods.
    /// </summary>
    public class ExportService : IExportService
    {
        /// <inheritdoc />
        public string Export(IExportRequest request, IExportPreferences preferences)
        {
            // Null checks come before any file-system work, so a bad request leaves nothing on
            // disk.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (preferences == null)
            {
                throw new ArgumentNullException(nameof(preferences));
            }

            if (request.Measurement == null)
            {
                throw new ArgumentNullException(nameof(request.Measurement));
            }
            // The target directory must already exist; it is never created here.
            if (string.IsNullOrEmpty(request.ExportFileInfo.FilePath) || !Directory.Exists(request.ExportFileInfo.FilePath))
            {
                throw new ArgumentException($"Invalid file path. Directory does not exist: \"{request.ExportFileInfo.FilePath}\"");
            }
            if (string.IsNullOrEmpty(request.ExportFileInfo.FileName))
            {
                // An empty name becomes the per-instance default, such as "Export_" followed by
                // the date the service was constructed.
                request.ExportFileInfo.FileName = _defaultFileName;
            }
            // This writes back into the caller's ExportFileInfo, so FullFilePath below and the
            // engine both see the deduplicated name.
            request.ExportFileInfo.FileName = GetUniqueFileName(request.ExportFileInfo);

            var exportEngine = ExportHelper.GetExportEngineOfFileType(request.ExportFileInfo.FileType);
            // The engine is chosen from FileType alone, so the file name gets no extension of its
            // own here.
            exportEngine.CreateAndStore(request, preferences);
            return request.ExportFileInfo.FullFilePath;
        }

        /// <inheritdoc />
        public List<string> Export(IEnumerable<IExportRequest> requests, IExportPreferences preferences)
        {
            var fileNames = new List<string>();
            // Requests run in order; if one throws, the loop stops and the files already written
            // stay on disk.
            foreach (var request in requests)
            {
                fileNames.Add(Export(request, preferences));
            }
            
            return fileNames;
        }

        /// <inheritdoc />
        public string ExportArchive(IEnumerable<IExportRequest> requests, IExportFileInfo archiveFileInfo,
            IExportPreferences preferences)
        {
            // The folder name is checked against existing folders and against an archive file of
            // the same name, so the zip created below does not collide with either at check time.
            var folder = CreateDirectory(archiveFileInfo);

            foreach (var request in requests)
            {
                // Each request is redirected into the temporary folder, overwriting its own
                // FilePath, which passes the directory check in Export.
                request.ExportFileInfo.FilePath = folder.FullName;
                Export(request, preferences);
            }

            // The zip sits next to the folder, named after it: folder "Data (1)" gives "Data (1)"
            // plus the archive type's extension.
            var fullZipPath = folder.FullName + FileExtensionHelper.GetFileExtension(archiveFileInfo.FileType);
            ZipFile.CreateFromDirectory(folder.FullName, fullZipPath);

            // Deleting recursively removes the per-request files, leaving only the zip. If an
            // export throws first, this step is never reached and the folder remains.
            folder.Delete(true);
            return fullZipPath;
        }

        /// <inheritdoc />
        public string Report(IExportRequest request, IReportTemplateInfo templateInfo, IExportPreferences preferences)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (preferences == null)
            {
                throw new ArgumentNullException(nameof(preferences));
            }

            if (request.Measurement == null)
            {
                throw new ArgumentNullException(nameof(request.Measurement));
            }
            // The message uses ?. because templateInfo may be null here.
            if (templateInfo == null || !File.Exists(templateInfo.TemplateFilePath))
            {
                throw new ArgumentException($"Report template does not exist! Path: \"{templateInfo?.TemplateFilePath}\"");
            }
            if (string.IsNullOrEmpty(request.ExportFileInfo.FilePath) || !Directory.Exists(request.ExportFileInfo.FilePath))
            {
                throw new ArgumentException($"Invalid file path. Directory does not exist: \"{request.ExportFileInfo.FilePath}\"");
            }
            // Unlike Export, an empty FileName is not assigned first, but GetUniqueFileName falls
            // back to the same default, so the result is the same.
            request.ExportFileInfo.FileName = GetUniqueFileName(request.ExportFileInfo);

            var reportEngine = ReportHelper.GetReportEngine(templateInfo.ReportType);
            reportEngine.CreateAndStore(request, templateInfo, preferences);
            return request.ExportFileInfo.FullFilePath;
        }

        private List<MeasurementFileFormatChannelCalculation> FilterForOverflowCalculations(
            IEnumerable<MeasurementFileFormatChannelCalculation> calculations)
        {
            // Keeps only the Poleni, Thomson and Venturi overflow types and copies them into a new
            // list.
            return calculations.Where(calc =>
                    calc.CalculationTypeId == (int) CalculationType.OverflowPoleni ||
                    calc.CalculationTypeId == (int) CalculationType.OverflowThomson ||
                    calc.CalculationTypeId == (int) CalculationType.OverflowVenturi)
                .ToList();
        }

        /// <inheritdoc />
        public List<string> Report(IEnumerable<IExportRequest> requests, IReportTemplateInfo templateInfo, IExportPreferences preferences)
        {
            var result = new List<string>();
            foreach (var request in requests)
            {
                // Every request uses the same template and preferences.
                result.Add(Report(request, templateInfo, preferences));
            }
           
            return result;
        }

        /// <inheritdoc />
        public string ReportArchive(
            IEnumerable<IExportRequest> requests, 
            IExportFileInfo archiveFileInfo,
            IReportTemplateInfo templateInfo, 
            IExportPreferences preferences)
        {
            var folder = CreateDirectory(archiveFileInfo);
            foreach (var exportRequest in requests)
            {
                // As in ExportArchive, each request's FilePath is overwritten with the temporary
                // folder.
                exportRequest.ExportFileInfo.FilePath = folder.FullName;
                Report(exportRequest, templateInfo, preferences);
            }

            var fullZipPath = folder.FullName + FileExtensionHelper.GetFileExtension(archiveFileInfo.FileType);
            ZipFile.CreateFromDirectory(folder.FullName, fullZipPath);

            folder.Delete(true);
            return fullZipPath;
        }

        #region Obsolete Methods

        /// <summary>
        /// Marking it Obsolete with error set to true turns every call into a compile error; the
        /// body only throws.
        /// </summary>
        [Obsolete("Use new Method with IExportRequest", true)]
        public string Export(
            MeasurementFileFormat measurement,
            List<ChannelInfo> channelsToExport,
            ExportParameters parameters)
        {
            throw new NotImplementedException("Removed obsolete method");
        }

        [Obsolete("Use new Method with IExportRequest", true)]
        public string Export(
            List<MeasurementFileFormat> measurements,
            List<List<ChannelInfo>> channelsToExportPerDevice,
            List<List<MeasurementFileFormatChannelCalculation>> channelCalculationsPerDevice,
            Filetype type,
            string filePath,
            string filename)
        {
            throw new NotImplementedException("Removed obsolete method");
        }

        [Obsolete("Use new Method with IExportRequest", true)]
        public string Export(
            List<MeasurementFileFormat> measurements,
            List<List<ChannelInfo>> channelsToExportPerDevice,
            List<List<MeasurementFileFormatChannelCalculation>> channelCalculationsPerDevice,
            Filetype type,
            string filePath,
            string fileName,
            List<UnitInfo> customUnits)
        {
            throw new NotImplementedException("Removed obsolete method");
        }


        [Obsolete("Use new Method with IExportRequest", true)]
        public string Report(MeasurementFileFormat measurement, ReportParameters parameters)
        {
            throw new NotImplementedException("Removed obsolete method");
        }
        #endregion
        /// <summary>
        /// The character class matches / \ ? % * : | " &lt; and &gt;, and each match is replaced
        /// with "_".
        /// </summary>
        private readonly string _illegalFilenameCharactersRegex = "[/\\\\?%*:|\"<>]";
        private readonly string _illegalFilenameCharactersReplacement = "_";

        private string GetUniqueFileName(IExportFileInfo exportFileInfo)
        {
            var extension = FileExtensionHelper.GetFileExtension(exportFileInfo.FileType);
            var filename = string.IsNullOrEmpty(exportFileInfo.FileName) ? _defaultFileName : exportFileInfo.FileName;
            // Example: "Run:1/2" becomes "Run_1_2".
            filename = Regex.Replace(filename, _illegalFilenameCharactersRegex, _illegalFilenameCharactersReplacement);
            var path = Path.Combine(exportFileInfo.FilePath, filename + extension);
            var numberModifier = 0;
            // Only files are checked, and the counter starts at 1. If "Run_1_2" plus the extension
            // exists, "Run_1_2 (1)" is tried, then "Run_1_2 (2)", and so on.
            while (File.Exists(path))
            {
                numberModifier++;
                path = Path.Combine(exportFileInfo.FilePath,
                    $"{filename} ({numberModifier}){extension}");
            }

            // Only the bare name is returned, because FullFilePath appends the extension again.
            return Path.GetFileNameWithoutExtension(path);
        }

        private DirectoryInfo CreateDirectory(IExportFileInfo archiveFileInfo)
        {
            // The returned folder is new, so the zip holds only this call's output.
            var directoryDestinationPath = GetUniqueArchivePath(archiveFileInfo);

            return Directory.CreateDirectory(directoryDestinationPath);
        }

        private string GetUniqueArchivePath(IExportFileInfo archiveFileInfo)
        {
            var directoryName = archiveFileInfo.FileName;
            var numberModifier = 0;
            // A name is rejected if either the folder or the archive file already exists. This
            // differs from GetUniqueFileName, which checks only files. Archive names are not
            // cleaned of illegal characters.
            while (Directory.Exists(Path.Combine(archiveFileInfo.FilePath, directoryName)) ||
                   File.Exists(Path.Combine(archiveFileInfo.FilePath,
                       directoryName + FileExtensionHelper.GetFileExtension(archiveFileInfo.FileType))))
            {
                numberModifier++;
                directoryName = $"{archiveFileInfo.FileName} ({numberModifier})";
            }

            return Path.Combine(archiveFileInfo.FilePath, directoryName);
        }

        /// <summary>
        /// The date is read once, when the service is created, so a long-lived instance keeps the
        /// same default name on later days.
        /// </summary>
        private readonly string _defaultFileName = $"Export_{DateTime.Now:yyyy-MM-dd}";
    }
}
