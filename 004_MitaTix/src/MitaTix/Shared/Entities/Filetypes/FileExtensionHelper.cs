/*
 * Maps each Filetype to its file extension and to the description shown in file dialogs. Each
 * switch throws for any value it does not list, so a new Filetype needs a case in both.
 */
using System;

namespace MitaTix.Shared.Entities.Filetypes
{
    public static class FileExtensionHelper
    {
        /// <summary>The extension of a file type, with its leading dot.</summary>
        public static string GetFileExtension(Filetype fileType)
        {
            switch (fileType)
            {
                case Filetype.Csv: return ".csv";
                case Filetype.Excel: return ".xlsx";
                case Filetype.Pdf: return ".pdf";
                case Filetype.Docx: return ".docx";
                case Filetype.Png: return ".png";
                case Filetype.Jpeg: return ".jpg";
                case Filetype.Zip: return ".zip";
                // Record files use the plain .json extension.
                case Filetype.GarvizaMeasurementFileFormat: return ".json";
                // Hydras shares ".zip" with Zip and AquaInfo shares ".csv" with Csv, so an
                // extension alone does not identify the type.
                case Filetype.Hydras: return ".zip";
                case Filetype.AquaInfo: return ".csv";
                // An integer cast to Filetype outside the listed cases ends up here.
                default: throw new ArgumentOutOfRangeException(nameof(fileType), fileType, null);
            }
        }

        /// <summary>The description of a file type for file dialogs.</summary>
        public static string GetFileExtensionDescription(Filetype fileType)
        {
            switch (fileType)
            {
                case Filetype.Csv: return "CSV file";
                case Filetype.Excel: return "Excel workbook";
                case Filetype.Pdf: return "PDF document";
                case Filetype.Docx: return "Word document";
                case Filetype.Png: return "PNG image";
                case Filetype.Jpeg: return "JPEG image";
                case Filetype.Zip: return "ZIP archive";
                case Filetype.GarvizaMeasurementFileFormat: return "Record file";
                case Filetype.Hydras: return "HYDRAS archive";
                // Unlisted values throw instead of returning an empty description.
                default: throw new ArgumentOutOfRangeException(nameof(fileType), fileType, null);
            }
        }
    }
}
