/*
 * Holds a water-level calculation with no parameters of its own: reading and writing fall entirely
 * to the pressure base, and only the result channel differs.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Water level over the sensor: (P1 - P2) · 100000 / (Density · Gravity) + Offset, m.</summary>
    public class HeightOfWaterChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public HeightOfWaterChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public HeightOfWaterChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        /// <summary>
        /// The WaterLevel channel applies only to new calculations; a stored one keeps its saved
        /// ChannelInfo unless that is null.
        /// </summary>
        public HeightOfWaterChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.HeightOfWater, ResultChannel(ChannelType.WaterLevel), calculation, channels)
        {
        }
    }
}
