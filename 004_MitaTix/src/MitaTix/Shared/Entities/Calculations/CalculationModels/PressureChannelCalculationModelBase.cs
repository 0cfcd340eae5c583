/*
 * Holds the parameters shared by the pressure-based calculations: the two pressure channels, the
 * compensation switch, density, gravity, an offset and a date window. Derived models call
 * base.Read and base.Write first and then add their own keys. Read runs from the
 * ChannelCalculationModelBase constructor, after derived initializers but before any derived
 * constructor body.
 */
using System;
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>
    /// A calculation from a hydrostatic pressure (bar), optionally less a barometric pressure,
    /// over the rows between FromDate and ToDate (both inclusive, null: open).
    /// </summary>
    public abstract class PressureChannelCalculationModelBase : ChannelCalculationModelBase
    {
        protected PressureChannelCalculationModelBase(CalculationType calculationType, ChannelInfo resultChannel,
            MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(calculationType, resultChannel, calculation, channels)
        {
        }

        public ChannelInfo HydrostaticPressureChannel { get; set; }

        public ChannelInfo BarometricPressureChannel { get; set; }

        public bool UseBarometricPressureToCompensate { get; set; }

        /// <summary>Medium density, kg/m³.</summary>
        public double Density { get; set; } = 998.2;

        /// <summary>Gravity, m/s².</summary>
        public double Gravity { get; set; } = 9.80665;

        /// <summary>Added to the result, m.</summary>
        public double Offset { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            // A missing or non-integer id leaves the channel null.
            HydrostaticPressureChannel = ReadChannel(parameters, CalculationParameter.Pressure1Channel);
            BarometricPressureChannel = ReadChannel(parameters, CalculationParameter.Pressure2Channel);
            // Missing or unparsable text reads as false, so compensation is off unless "True" is
            // stored.
            UseBarometricPressureToCompensate = ReadBool(parameters, CalculationParameter.Pressure2Enabled);
            // When the key is missing, Density and Gravity keep their initializer values, 998.2
            // and 9.80665.
            Density = ReadDouble(parameters, CalculationParameter.Density, Density);
            Gravity = ReadDouble(parameters, CalculationParameter.Gravity, Gravity);
            Offset = ReadDouble(parameters, CalculationParameter.Offset, Offset);
            // An absent date reads as null, which leaves the window open on that side.
            FromDate = ReadDate(parameters, CalculationParameter.FromDate);
            ToDate = ReadDate(parameters, CalculationParameter.ToDate);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            WriteChannel(parameters, CalculationParameter.Pressure1Channel, HydrostaticPressureChannel);
            WriteChannel(parameters, CalculationParameter.Pressure2Channel, BarometricPressureChannel);
            // bool.ToString gives "True" or "False", which ReadBool parses back. Unlike the
            // channels and dates, this key is always written.
            parameters[CalculationParameter.Pressure2Enabled] = UseBarometricPressureToCompensate.ToString();
            WriteDouble(parameters, CalculationParameter.Density, Density);
            WriteDouble(parameters, CalculationParameter.Gravity, Gravity);
            WriteDouble(parameters, CalculationParameter.Offset, Offset);
            // A null date writes no key. GetBase builds a new dictionary each time, so a cleared
            // date is left out of the stored form rather than saved as empty text.
            WriteDate(parameters, CalculationParameter.FromDate, FromDate);
            WriteDate(parameters, CalculationParameter.ToDate, ToDate);
        }
    }
}
