namespace MitaTix.Shared.Entities.Filetypes
{
    /// <summary>Kinds of files the program writes.</summary>
    public enum Filetype
    {
        Csv = 0,
        Excel = 1,
        Pdf = 2,
        Docx = 3,
        Png = 4,
        Jpeg = 5,
        Zip = 6,

        /// <summary>A record file (.json), as the program stores records.</summary>
        GarvizaMeasurementFileFormat = 7,

        /// <summary>Files for HYDRAS, packed in one archive.</summary>
        Hydras = 8,

        /// <summary>Semicolon-separated text for AquaInfo (.csv).</summary>
        AquaInfo = 9
    }
}
