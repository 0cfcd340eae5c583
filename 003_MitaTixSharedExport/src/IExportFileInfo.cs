using MitaTix.Shared.Entities.Filetypes;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Information of an export file.
    /// </summary>
    public interface IExportFileInfo
    {
        /// <summary>
        /// The directory of the file.
        /// </summary>
        string FilePath { get; set; }

        /// <summary>
        /// The name of the file without extension.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// The file type, which also gives the extension.
        /// </summary>
        Filetype FileType { get; set; }

        /// <summary>
        /// Directory, name and extension combined.
        /// </summary>
        string FullFilePath { get; }
    }
}
