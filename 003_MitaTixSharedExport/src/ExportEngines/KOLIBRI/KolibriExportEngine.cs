/*
 * Serializes the request's measurement to JSON with Newtonsoft.Json and writes it as the whole
 * export file, turning every failure into an ExportFailedException.
 */
using System;
using System.IO;
using MitaTix.Shared.Export.Exceptions;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Channel;
using Newtonsoft.Json;

namespace MitaTix.Shared.Export.ExportEngines.KOLIBRI
{
    internal class KolibriExportEngine : ExportEngineBase
    {
        #region Public Functions
        /// <summary>
        /// Create and store the measurement as json into a file
        /// </summary>
        /// <param name="request"></param>
        /// <param name="preferences"></param>
        public override void CreateAndStore(IExportRequest request, IExportPreferences preferences)
        {
            try
            {
                // The measurement is serialized with default JsonConvert settings, so the output
                // follows the property layout of the measurement type.
                string jsonData = JsonConvert.SerializeObject(request.Measurement);
                // WriteAllText creates the file, or overwrites an existing file at that path.
                File.WriteAllText(request.ExportFileInfo.FullFilePath, jsonData);
            }
            catch (DirectoryNotFoundException dirNotFoundEx)
            {
                // The specific exceptions come first because the general catch below would
                // otherwise take them; each keeps the original as its inner exception.
                throw new ExportFailedException("Export directory not found.", dirNotFoundEx);
            }
            catch (UnauthorizedAccessException authorizedEx)
            {
                throw new ExportFailedException("Permission denied for export directory", authorizedEx);
            }
            // all other exceptions 
            catch (Exception ex)
            {
                // Serialization errors land here too, so any failure surfaces as an
                // ExportFailedException.
                throw new ExportFailedException("Export Failed", ex);
            }
        }
        #endregion Public Functions
    }
}
