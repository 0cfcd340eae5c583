/*
 * Holds the settings of a water-level-above-sea calculation: the shared pressure parameters plus
 * the wellhead height and the installation length. Read and Write call the base first and then
 * handle the two extra keys, so the stored dictionary holds every pressure key plus AbsoluteHeight
 * and MeasurementHeight.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Water level above sea: AbsoluteHeight - InstallationLength + (P1 - P2) · 100000 / (Density · Gravity) + Offset, m.</summary>
    public class HeightOfWaterAboveSeaChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public HeightOfWaterAboveSeaChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public HeightOfWaterAboveSeaChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        /// <summary>
        /// A new calculation takes the WaterLevelOverSea channel from ChannelInfo.GetChannelInfo as
        /// its result. A stored one keeps the channel saved with it unless that is null.
        /// </summary>
        public HeightOfWaterAboveSeaChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.HeightOfWaterAboveSea, ResultChannel(ChannelType.WaterLevelOverSea), calculation, channels)
        {
        }

        /// <summary>Height A of the wellhead above sea, m.</summary>
        public double AbsoluteHeight { get; set; }

        /// <summary>Installation length B, wellhead to sensor, m.</summary>
        public double InstallationLength { get; set; }

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            AbsoluteHeight = ReadDouble(parameters, CalculationParameter.AbsoluteHeight, AbsoluteHeight);
            // Both heights have no initializer, so a missing or unparsable entry leaves 0. A
            // written 12.5 comes back as exactly 12.5 because WriteDouble stores round-trip
            // invariant text.
            InstallationLength = ReadDouble(parameters, CalculationParameter.MeasurementHeight, InstallationLength);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            WriteDouble(parameters, CalculationParameter.AbsoluteHeight, AbsoluteHeight);
            WriteDouble(parameters, CalculationParameter.MeasurementHeight, InstallationLength);
        }
    }
}
