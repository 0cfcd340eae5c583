/*
 * Holds the settings of a force calculation: the shared pressure parameters plus the area, which
 * Read and Write move to and from the Area key after the base keys.
 */
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>Force of the pressure on an area: (P1 - P2) · 100000 · Area, N.</summary>
    public class ForceChannelCalculationModel : PressureChannelCalculationModelBase
    {
        public ForceChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public ForceChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        /// <summary>
        /// A new calculation produces an ad-hoc channel named Force with unit type Force and
        /// ChannelType.None. A stored calculation keeps its saved ChannelInfo unless that is null.
        /// </summary>
        public ForceChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.Force, ResultChannel("Force", UnitType.Force), calculation, channels)
        {
        }

        /// <summary>Area the pressure acts on, m².</summary>
        public double Area { get; set; } = 1;

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            base.Read(parameters);
            // Area's initializer sets 1 before the base constructor calls Read, so a stored
            // calculation without an Area entry keeps 1.
            Area = ReadDouble(parameters, CalculationParameter.Area, Area);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            base.Write(parameters);
            WriteDouble(parameters, CalculationParameter.Area, Area);
        }
    }
}
