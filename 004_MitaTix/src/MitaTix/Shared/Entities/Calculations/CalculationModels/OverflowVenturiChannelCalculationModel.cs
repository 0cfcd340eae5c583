/*
 * Holds the settings of a Venturi flume flow calculation: the shared pressure parameters plus
 * throat width and discharge coefficient, with no wall height. Read and Write call the base first,
 * then map the two extras to the FormWidth and FormularFactor keys.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Flow through a Venturi flume: FormFactor · FormWidth · 2/3 · √(2 · Gravity / 3) · h^1.5, h the water level, m³/s.</summary>
    public class OverflowVenturiChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public OverflowVenturiChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public OverflowVenturiChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        /// <summary>
        /// A new calculation produces an ad-hoc channel named Flow Venturi with unit type Flow and
        /// ChannelType.None.
        /// </summary>
        public OverflowVenturiChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.OverflowVenturi, ResultChannel("Flow Venturi", UnitType.Flow), calculation, channels)
        {
        }

        /// <summary>Throat width, m.</summary>
        public double FormWidth { get; set; } = 1;

        /// <summary>Discharge coefficient.</summary>
        public double FormFactor { get; set; } = 1;

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            // Both initializers set 1 before the base constructor runs Read. A stored calculation
            // lacking these keys therefore reads back with a width of 1 m and a coefficient of 1.
            FormWidth = ReadDouble(parameters, CalculationParameter.FormWidth, FormWidth);
            FormFactor = ReadDouble(parameters, CalculationParameter.FormularFactor, FormFactor);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            WriteDouble(parameters, CalculationParameter.FormWidth, FormWidth);
            WriteDouble(parameters, CalculationParameter.FormularFactor, FormFactor);
        }
    }
}
