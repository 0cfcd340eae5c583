/*
 * Holds the settings of a Poleni weir flow calculation: the shared pressure parameters plus the
 * wall height, weir width and discharge coefficient. Read and Write call the base first and then
 * map the three extras to the Height, FormWidth and FormularFactor keys.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Flow over a rectangular weir (Poleni): FormFactor · 2/3 · FormWidth · √(2 · Gravity) · h^1.5, h the water column above the wall, m³/s.</summary>
    public class OverflowPoleniChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public OverflowPoleniChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public OverflowPoleniChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        /// <summary>
        /// A new calculation produces an ad-hoc channel named Flow Poleni with unit type Flow and
        /// ChannelType.None.
        /// </summary>
        public OverflowPoleniChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.OverflowPoleni, ResultChannel("Flow Poleni", UnitType.Flow), calculation, channels)
        {
        }

        /// <summary>Wall height as the pressure of its water column, bar.</summary>
        public double WallHeight { get; set; }

        /// <summary>Weir width, m.</summary>
        public double FormWidth { get; set; } = 1;

        /// <summary>Discharge coefficient.</summary>
        public double FormFactor { get; set; } = 0.6;

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            // Each fallback is the current value. The initializers FormWidth = 1 and FormFactor =
            // 0.6 run before the base constructor calls Read, so a stored calculation lacking
            // those keys keeps those defaults. WallHeight stays 0.
            WallHeight = ReadDouble(parameters, CalculationParameter.Height, WallHeight);
            FormWidth = ReadDouble(parameters, CalculationParameter.FormWidth, FormWidth);
            FormFactor = ReadDouble(parameters, CalculationParameter.FormularFactor, FormFactor);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            // WallHeight is stored in bar, like the pressure channels, not in metres.
            WriteDouble(parameters, CalculationParameter.Height, WallHeight);
            WriteDouble(parameters, CalculationParameter.FormWidth, FormWidth);
            WriteDouble(parameters, CalculationParameter.FormularFactor, FormFactor);
        }
    }
}
