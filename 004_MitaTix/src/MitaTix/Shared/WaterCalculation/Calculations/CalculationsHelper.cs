using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.WaterCalculation.Calculations
{
    public static class CalculationsHelper
    {
        /// <summary>
        /// The channel calculation of the calculation the device was set to when it recorded: the
        /// water level one, else the overflow one, else the tank one; null when none was set.
        /// </summary>
        public static MeasurementFileFormatChannelCalculation GenerateCalculation(DeviceWaterCalculationSettings settings)
        {
            return settings.WaterLevelCalculation ?? settings.OverflowCalculation ?? settings.TankCalculation;
        }
    }
}
