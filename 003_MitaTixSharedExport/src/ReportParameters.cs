using System;
using MitaTix.Shared.Export.ReportEngines;
using MitaTix.Shared.Entities.Units;
using System.Collections.Generic;
using System.Globalization;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Report parameters for report creation method.
    /// </summary>
    public class ReportParameters
    {
        /// <summary>
        /// File type for the generated report.
        /// </summary>
        public Filetype? FileType { get; set; } = null;

        /// <summary>
        /// Type of the report.
        /// </summary>
        public ReportType ReportType { get; set; }

        /// <summary>
        /// Full filepath of the report template file.
        /// </summary>
        public string TemplateFilePath { get; set; }

        /// <summary>
        /// Full filepath of the saved report file.
        /// </summary>
        public string FilePath { get; set; }


        /// <summary>
        /// Like the rest of this class, this property is used by the obsolete Report overload. That
        /// overload is a compile error to call and throws NotImplementedException. IExportRequest
        /// and IReportTemplateInfo now carry the same values.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Settings for custom units that map to a specific type of unit. Used for exporting channel data.
        /// </summary>
        public List<UnitInfo> CustomUnits { get; set; }

        /// <summary>
        /// Settings for decimal places that map to a specific type of unit. Used for exporting channel data.
        /// </summary>
        public Dictionary<UnitType, int> DecimalPlaces { get; set; }

        /// <summary>
        /// Culture for formatting exported numbers.
        /// </summary>
        public CultureInfo NumbersFormatCulture { get; set; }

        /// <summary>
        /// Containing settings for the usage of all the calculations in the export.
        /// </summary>
        public List<MeasurementFileFormatChannelCalculation> ChannelCalculations { get; set; }
    }
}
