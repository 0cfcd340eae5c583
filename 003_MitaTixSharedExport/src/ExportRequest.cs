using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Object containing an export request for a single <see cref="MeasurementFileFormat"/>.
    /// Provides additional information of what part of the measurement and which channel calculations should be exported.
    /// </summary>
    public class ExportRequest : IExportRequest
    {
        /// <summary>
        /// Empty constructor for <see cref="ExportRequest"/>.
        /// </summary>
        public ExportRequest()
        {
        }

        /// <summary>
        /// Constructor for <see cref="ExportRequest"/>. 
        /// </summary>
        /// <param name="exportFileInfo">Export file information.</param>
        /// <param name="measurement">The complete measurement to be exported.</param>
        /// <param name="channels">The channels that shall be exported.</param>
        /// <param name="channelCalculations">The calculations that shall be exported.</param>
        public ExportRequest(
           IExportFileInfo exportFileInfo, 
           MeasurementFileFormat measurement, 
           IEnumerable<ChannelInfo> channels,
           IEnumerable<MeasurementFileFormatChannelCalculation> channelCalculations)
        {
            // The request keeps the given sequences as they are. Nothing is validated here, so
            // null arguments only fail later, when ExportService or an engine reads them.
            ExportFileInfo = exportFileInfo;
            Measurement = measurement;
            Channels = channels;
            ChannelCalculations = channelCalculations;
        }

        /// <summary>
        /// Constructor for <see cref="ExportRequest"/>. 
        /// </summary>
        /// <param name="exportFileInfo">Export file information.</param>
        /// <param name="measurement">The complete measurement to be exported.</param>
        /// <param name="channels">The channels that shall be exported.</param>
        public ExportRequest(IExportFileInfo exportFileInfo, MeasurementFileFormat measurement, IEnumerable<ChannelInfo> channels)
        {
            ExportFileInfo = exportFileInfo;
            Measurement = measurement;
            Channels = channels;
            // This reads measurement.Header. A null measurement therefore throws
            // NullReferenceException here, before ExportService can raise its
            // ArgumentNullException.
            ChannelCalculations = measurement.Header.ChannelCalculations;
        }

        /// <summary>
        /// Constructor for <see cref="ExportRequest"/>. 
        /// </summary>
        /// <param name="exportFileInfo">Export file information.</param>
        /// <param name="measurement">The complete measurement to be exported.</param>
        /// <param name="channelCalculations">The calculations that shall be exported.</param>
        public ExportRequest(
            IExportFileInfo exportFileInfo, 
            MeasurementFileFormat measurement, 
            IEnumerable<MeasurementFileFormatChannelCalculation> channelCalculations)
        {
            ExportFileInfo = exportFileInfo;
            Measurement = measurement;
            ChannelCalculations = channelCalculations;
            // Channels is a deferred LINQ Select over the header's body definitions. It is
            // evaluated each time an engine enumerates it, so changes to that collection before
            // the export are reflected.
            Channels = measurement.Header.MeasurementDefinitionsInBody.Select(ChannelInfo.GetChannelInfo);
        }
        /// <summary>
        /// Constructor for <see cref="ExportRequest"/>. 
        /// </summary>
        /// <param name="exportFileInfo">Export file information.</param>
        /// <param name="measurement">The complete measurement to be exported.</param>
        public ExportRequest(IExportFileInfo exportFileInfo, MeasurementFileFormat measurement)
        {
            ExportFileInfo = exportFileInfo;
            Measurement = measurement;
            // Without explicit selections, every calculation in the header and every channel
            // defined in the body is exported. A null measurement throws here, as in the other
            // header-based constructors.
            ChannelCalculations = measurement.Header.ChannelCalculations;
            Channels = measurement.Header.MeasurementDefinitionsInBody.Select(ChannelInfo.GetChannelInfo);
        }

        /// <inheritdoc />
        public MeasurementFileFormat Measurement { get; set; }

        /// <inheritdoc />
        public IEnumerable<ChannelInfo> Channels { get; set; }

        /// <inheritdoc />
        public IEnumerable<MeasurementFileFormatChannelCalculation> ChannelCalculations { get; set; }

        /// <inheritdoc />
        public IExportFileInfo ExportFileInfo { get; set; }
    }
}
