namespace MitaTix.Shared.Entities.Calculations
{
    /// <summary>
    /// Keys of the stored calculation parameters. Values are invariant-culture text: channel ids,
    /// "True"/"False", numbers in base units, dates as round-trip ("o") UTC text.
    /// </summary>
    public enum CalculationParameter
    {
        /// <summary>Id of the hydrostatic pressure channel.</summary>
        Pressure1Channel = 1,

        /// <summary>Id of the barometric pressure channel.</summary>
        Pressure2Channel = 2,

        /// <summary>Whether the barometric channel is subtracted.</summary>
        Pressure2Enabled = 3,

        /// <summary>Medium density, kg/m³.</summary>
        Density = 4,

        /// <summary>Gravity, m/s².</summary>
        Gravity = 5,

        /// <summary>Offset added to the result, in m (Offset calculation: in the unit the user entered it).</summary>
        Offset = 6,

        /// <summary>Installation length (B), m.</summary>
        MeasurementHeight = 7,

        /// <summary>Height of the wellhead above sea (A), m.</summary>
        AbsoluteHeight = 8,

        /// <summary>Wall height of a weir, bar (the water column as pressure).</summary>
        Height = 9,

        /// <summary>Width of the weir or flume, m.</summary>
        FormWidth = 10,

        /// <summary>Notch angle of a Thomson weir, °.</summary>
        FormAngle = 11,

        /// <summary>Discharge coefficient of a weir or flume.</summary>
        FormularFactor = 12,

        /// <summary>Area the pressure acts on (Force) or tank base area (Tank), m².</summary>
        Area = 13,

        /// <summary>Id of the channel an Offset calculation shifts.</summary>
        SourceChannel = 14,

        /// <summary>Start of the calculated time span (inclusive).</summary>
        FromDate = 15,

        /// <summary>End of the calculated time span (inclusive).</summary>
        ToDate = 16
    }
}
