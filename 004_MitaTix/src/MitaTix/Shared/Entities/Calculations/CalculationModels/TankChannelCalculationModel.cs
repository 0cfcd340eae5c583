/*
 * Holds a tank volume calculation: the shared pressure parameters plus the tank base area under
 * the Area key.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Volume stored in an upright tank: ((P1 - P2) · 100000 / (Density · Gravity) + Offset) · Area, m³.</summary>
    public class TankChannelCalculationModel : PressureChannelCalculationModelBase
    {
        /// <summary>
        /// This is the only constructor and it passes no channel list, so Channels is
        /// ChannelInfo.GetChannels() and stored channel ids resolve there. A new calculation gets
        /// the StoredVolume result channel.
        /// </summary>
        public TankChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : base(CalculationType.Tank, ResultChannel(ChannelType.StoredVolume), calculation, null)
        {
        }

        /// <summary>Base area of the tank, m².</summary>
        public double Area { get; set; } = 1;

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            // Area's initializer sets 1 before Read runs, so a missing or unparsable key keeps 1.
            Area = ReadDouble(parameters, CalculationParameter.Area, Area);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            WriteDouble(parameters, CalculationParameter.Area, Area);
        }
    }
}
