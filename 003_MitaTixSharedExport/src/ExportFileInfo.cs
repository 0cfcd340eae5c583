using System.IO;
using MitaTix.Shared.Entities.Filetypes;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Container for information of an export file.
    /// </summary>
    public class ExportFileInfo : IExportFileInfo
    {

        /// <summary>
        /// Constructor for <see cref="ExportFileInfo"/>. 
        /// </summary>
        /// <param name="filePath">The path to the file.</param>
        /// <param name="fileName">The name of the file without extension.</param>
        /// <param name="fileType">The file type of the file.</param>
        public ExportFileInfo(string filePath, string fileName, Filetype fileType)
        {
            // FileName is expected without an extension. FullFilePath appends the extension
            // derived from FileType.
            FilePath = filePath;
            FileName = fileName;
            FileType = fileType;
        }
        /// <summary>
        /// Constructor for <see cref="ExportFileInfo"/>. 
        /// </summary>
        /// <param name="fileName">The name of the file without extension.</param>
        /// <param name="fileType">The file type of the file.</param>
        public ExportFileInfo(string fileName, Filetype fileType)
        {
            // FilePath stays null here. FullFilePath then yields only the file name, and
            // ExportService.Export rejects the request until a directory is assigned.
            FileName = fileName;
            FileType = fileType;
        }

        /// <inheritdoc />
        public string FilePath { get; set; }

        /// <inheritdoc />
        public string FileName { get; set; }

        /// <inheritdoc />
        public Filetype FileType { get; set; }

        /// <inheritdoc />
        public string FullFilePath => Path.Combine(FilePath ?? string.Empty,FileName + FileExtensionHelper.GetFileExtension(FileType));
    }
}
