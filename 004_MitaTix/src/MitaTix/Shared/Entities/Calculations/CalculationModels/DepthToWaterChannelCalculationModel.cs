/*
 * Holds the settings of a depth-to-water calculation: the shared pressure parameters from the base
 * plus the installation length. The base constructor fills a stored calculation in through Read,
 * and GetBase collects it again through Write, each calling the base first.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Depth to water from the reference: InstallationLength - (P1 - P2) · 100000 / (Density · Gravity) + Offset, m.</summary>
    public class DepthToWaterChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public DepthToWaterChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        /// <summary>
        /// Without a channel list the base falls back to ChannelInfo.GetChannels(), so stored
        /// channel ids resolve against that list.
        /// </summary>
        public DepthToWaterChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        public DepthToWaterChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.DepthToWater, ResultChannel(ChannelType.WaterDepth), calculation, channels)
        {
        }

        /// <summary>Installation length B, reference to sensor, m.</summary>
        public double InstallationLength { get; set; }

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            // The installation length is kept under the MeasurementHeight key. A missing key or
            // text that is not an invariant number (e.g. "2,5") leaves the current value, 0.
            InstallationLength = ReadDouble(parameters, CalculationParameter.MeasurementHeight, InstallationLength);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            WriteDouble(parameters, CalculationParameter.MeasurementHeight, InstallationLength);
        }
    }
}
