using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// What to export of one measurement and where to.
    /// </summary>
    public interface IExportRequest
    {
        /// <summary>
        /// The complete measurement.
        /// </summary>
        MeasurementFileFormat Measurement { get; set; }

        /// <summary>
        /// The measured channels to export, in column order.
        /// </summary>
        IEnumerable<ChannelInfo> Channels { get; set; }

        /// <summary>
        /// The calculations to export, in column order after the measured channels.
        /// </summary>
        IEnumerable<MeasurementFileFormatChannelCalculation> ChannelCalculations { get; set; }

        /// <summary>
        /// Target of the export.
        /// </summary>
        IExportFileInfo ExportFileInfo { get; set; }
    }
}
