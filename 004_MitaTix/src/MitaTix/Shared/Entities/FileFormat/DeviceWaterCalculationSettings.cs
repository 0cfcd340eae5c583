namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>The calculations set in the device when it recorded; null where none was set.</summary>
    public class DeviceWaterCalculationSettings
    {
        public MeasurementFileFormatChannelCalculation WaterLevelCalculation { get; set; }

        public MeasurementFileFormatChannelCalculation OverflowCalculation { get; set; }

        public MeasurementFileFormatChannelCalculation TankCalculation { get; set; }
    }
}
