using System;
using System.Collections.Generic;

namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>What a record is: source device, time span, channels, calculations. Times are UTC.</summary>
    public class MeasurementFileFormatHeader
    {
        public string RecordId { get; set; }

        public Origin CreationOrigin { get; set; }

        public DateTime CreationDateTimeUTC { get; set; }

        /// <summary>The device clock at creation.</summary>
        public DateTime CreationDateTimeDeviceTime { get; set; }

        /// <summary>Time zone the record is shown in.</summary>
        public string IanaTimeZoneName { get; set; }

        public DateTime FirstMeasurementUTC { get; set; }

        public DateTime LastMeasurementUTC { get; set; }

        /// <summary>"class.group" of the device (see DeviceInfo.GetInfo).</summary>
        public string DeviceType { get; set; }

        public string DeviceName { get; set; }

        public string SerialNumber { get; set; }

        public string UniqueSerialNumber { get; set; }

        /// <summary>The channel id (ChannelType number) of each body column.</summary>
        public int[] MeasurementDefinitionsInBody { get; set; }

        public List<MeasurementFileFormatChannelCalculation> ChannelCalculations { get; set; } = new List<MeasurementFileFormatChannelCalculation>();

        /// <summary>Barometric compensations applied to this record.</summary>
        public CompensationInfo[] CompensationSourcesInfo { get; set; }

        /// <summary>The water calculation set in the device when it recorded.</summary>
        public DeviceWaterCalculationSettings WaterCalculationStoredInDeviceSettings { get; set; }

        public RemoteTransmissionUnitInfo RemoteTransmissionUnitInfo { get; set; }

        public MeasurementFileFormatCustomAttributes CustomAttributes { get; set; }

        /// <summary>
        /// File name (without extension) to export the record under: the record name, else device
        /// name and serial number, followed by the time of the first row.
        /// </summary>
        public string GenerateDefaultRecordName()
        {
            var name = string.IsNullOrWhiteSpace(CustomAttributes?.RecordName) ? $"{DeviceName}_{SerialNumber}" : CustomAttributes.RecordName;
            name = $"{name}_{FirstMeasurementUTC:yyyy-MM-dd_HH-mm-ss}";
            return MeasurementFileFormatHelper.ToFileName(name);
        }
    }
}
