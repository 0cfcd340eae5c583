/*
 * Holds the settings of a Thomson V-notch weir flow calculation: the shared pressure parameters
 * plus the notch height, notch angle and discharge coefficient. Read and Write call the base
 * first, then map the extras to the Height, FormAngle and FormularFactor keys.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Flow over a V-notch weir (Thomson): FormFactor · 8/15 · tan(FormAngle / 2) · √(2 · Gravity) · h^2.5, h the water column above the notch, m³/s.</summary>
    public class OverflowThomsonChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public OverflowThomsonChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public OverflowThomsonChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        /// <summary>
        /// A new calculation produces an ad-hoc channel named Flow Thomson with unit type Flow and
        /// ChannelType.None.
        /// </summary>
        public OverflowThomsonChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.OverflowThomson, ResultChannel("Flow Thomson", UnitType.Flow), calculation, channels)
        {
        }

        /// <summary>Height of the notch bottom as the pressure of its water column, bar.</summary>
        public double WallHeight { get; set; }

        /// <summary>Notch angle, °.</summary>
        public double FormAngle { get; set; } = 90;

        /// <summary>Discharge coefficient.</summary>
        public double FormFactor { get; set; } = 0.58;

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            WallHeight = ReadDouble(parameters, CalculationParameter.Height, WallHeight);
            // The initializers FormAngle = 90 and FormFactor = 0.58 run before the base
            // constructor calls Read. They are the fallbacks when a key is missing or its text
            // fails invariant parsing, e.g. "90°" leaves 90.
            FormAngle = ReadDouble(parameters, CalculationParameter.FormAngle, FormAngle);
            FormFactor = ReadDouble(parameters, CalculationParameter.FormularFactor, FormFactor);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            // Height and FormularFactor are the keys the Poleni model also uses. Each calculation
            // writes into its own new dictionary, so the shared keys do not clash.
            WriteDouble(parameters, CalculationParameter.Height, WallHeight);
            WriteDouble(parameters, CalculationParameter.FormAngle, FormAngle);
            WriteDouble(parameters, CalculationParameter.FormularFactor, FormFactor);
        }
    }
}
