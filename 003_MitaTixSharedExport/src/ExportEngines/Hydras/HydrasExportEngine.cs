using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using Force.DeepCloner;
using MitaTix.Shared.Export.Exceptions;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Channel;

namespace MitaTix.Shared.Export.ExportEngines.Hydras
{
    internal class HydrasExportEngine : ExportEngineBase
    {
        private const string HydrasDateFormat = "dd.MM.yyyy";
        private const string HydrasTimeFormat = "HH:mm:ss";

        #region public functions

        /// <summary>
        /// Create and store hydras csv strings (zipped) into a file from a measurement, channelpanel model and param
        /// </summary>
        /// <param name="request"></param>
        /// <param name="preferences"></param>
        public override void CreateAndStore(IExportRequest request, IExportPreferences preferences)
        {
            // The tick count keeps the temporary folder name unique per export, so runs writing
            // into the same directory do not share files.
            string toZip = string.Format("toZip{0}", DateTime.Now.Ticks);
            string filePathWithoutExtension = Path.Combine(Path.GetDirectoryName(request.ExportFileInfo.FullFilePath) ?? string.Empty, toZip);
            string filename = Path.GetFileNameWithoutExtension(request.ExportFileInfo.FullFilePath);
            // create temporary directory
            try
            {
                Directory.CreateDirectory(filePathWithoutExtension);
            }
            catch (DirectoryNotFoundException dirNotFoundEx)
            {
                throw new ExportFailedException("Export directory not found: " + filePathWithoutExtension, dirNotFoundEx);
            }

            // Set a fixed timezone (UTC+1) to have a constant timezone even if PC timezone changes
            var ianaTimeZoneName = request.Measurement.Header.IanaTimeZoneName;
            request.Measurement.Header.IanaTimeZoneName = "Etc/GMT-1";

            object[,] dataTable = ExportHelper.CreateDataTable(request, preferences, true);
            request.Measurement.Header.IanaTimeZoneName = ianaTimeZoneName;
            // texteditor contains the txt-lines to be written into a file
            int channelColumnIndex = 1;
            // Order must match the data table columns: measured channels first, then calculated
            // ones. Channel n reads column n + 2.
            var channelNameList = request.Channels.ShallowClone().Select(x => x.Name).ToList<string>();
            if (request.ChannelCalculations != null)
            {
                channelNameList.AddRange(request.ChannelCalculations.Select(x => x.ChannelInfo.Name));
            }

            foreach (var chName in channelNameList)
            {
                // Channels with the same name would map to the same path; a later one gets its
                // channel number appended, so it does not overwrite the earlier file.
                string path = Path.Combine(filePathWithoutExtension, string.Format("{0}-{1}-{2:dd.MM.yyyy}.txt", filename, chName, DateTime.Today));
                if (File.Exists(path))
                {
                    path = Path.Combine(filePathWithoutExtension, string.Format("{0}-{1} ({3})-{2:dd.MM.yyyy}.txt", filename, chName, DateTime.Today, channelColumnIndex));
                }
                int numRows = 1 + dataTable.GetLength(0); // columns names in first line
                StringBuilder textEditor = new StringBuilder();
                textEditor.AppendLine("<STATION>" + request.Measurement.Header.DeviceName + "</STATION><SENSOR>" + chName + "</SENSOR>");
                // Row 0 holds column names and is skipped. With 5 table rows, numRows is 6 and
                // rows 1 to 4 are written.
                for (int i = 1; i < numRows - 1; i++)
                {
                    // text editor contains data in hydras format
                    if (((double?)dataTable[i, channelColumnIndex + 2]).HasValue)
                    {
                        textEditor.Append(((DateTime)dataTable[i, 1]).ToString(HydrasDateFormat));
                        textEditor.Append("\t");
                        textEditor.Append(((DateTime)dataTable[i, 1]).ToString(HydrasTimeFormat));
                        textEditor.Append("\t");
                        // Formatted with the current culture, so the decimal separator follows the
                        // machine settings.
                        textEditor.Append(((double?)dataTable[i, channelColumnIndex + 2]).Value);
                        textEditor.Append("\r\n");
                    }
                }
                // the next channel is in the column to the right
                channelColumnIndex++;

                //write file for each channel
                try
                {
                    // Encoding.UTF8 makes each file start with a byte order mark.
                    File.WriteAllText(path, textEditor.ToString(), Encoding.UTF8);
                }
                catch (DirectoryNotFoundException dirNotFoundEx)
                {
                    Directory.Delete(filePathWithoutExtension, true);
                    throw new ExportFailedException("File.WriteAllText failed. Export directory not found. " + path, dirNotFoundEx);
                }
                catch (UnauthorizedAccessException authorizedEx)
                {
                    Directory.Delete(filePathWithoutExtension, true);
                    throw new ExportFailedException("Permission denied for export directory", authorizedEx);
                }
                // all other exceptions 
                catch (Exception ex)
                {
                    Directory.Delete(filePathWithoutExtension, true);
                    throw new ExportFailedException("Export Failed", ex);
                }
            }
            // zip folder and delete directory- delete files
            try
            {
                // The temporary folder is deleted once the archive has been created, or when
                // creation fails, e.g. because the target file already exists.
                ZipFile.CreateFromDirectory(filePathWithoutExtension, request.ExportFileInfo.FullFilePath);
                Directory.Delete(filePathWithoutExtension, true);
            }
            catch (Exception ex)
            {
                Directory.Delete(filePathWithoutExtension, true);
                throw new ExportFailedException("Export Failed due to compression", ex);
            }
        }
        #endregion
    }
}
