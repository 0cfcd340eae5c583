/*
 * Converts values between a quantity's base unit and its display units with a linear formula, and
 * keeps one process-wide display unit per UnitType. The base unit is simply the first Predefined
 * entry of each UnitType, and GetUnits and BaseUnits depend on that order. SetCurrentUnit records
 * a choice; CurrentUnit returns it, or falls back to the base unit. BaseToCurrent and
 * CurrentToBase both go through CurrentUnit, so every caller converts with the same choice.
 */
using System.Collections.Generic;
using System.Linq;

namespace MitaTix.Shared.Entities.Units
{
    /// <summary>
    /// A display unit of a quantity: value = base value * Factor + Offset. The predefined units
    /// and the current unit of each quantity are process-wide.
    /// </summary>
    public class UnitInfo
    {
        /// <summary>
        /// Order matters here: the first entry of each UnitType is its base unit, and each such
        /// first entry has Factor 1 and Offset 0. Moving another entry ahead of it changes the base
        /// unit. Example: 20 °C gives 20 * 1.8 + 32 = 68 °F.
        /// </summary>
        private static readonly UnitInfo[] Predefined =
        {
            new UnitInfo("Bar", "bar", UnitType.Pressure, 1, 0, true),
            new UnitInfo("Millibar", "mbar", UnitType.Pressure, 1000, 0, true),
            new UnitInfo("Hectopascal", "hPa", UnitType.Pressure, 1000, 0, true),
            new UnitInfo("Kilopascal", "kPa", UnitType.Pressure, 100, 0, true),
            new UnitInfo("Pound per square inch", "psi", UnitType.Pressure, 14.503773773, 0, true),
            new UnitInfo("Meter water column", "mH2O", UnitType.Pressure, 10.197162130, 0, true),
            new UnitInfo("Degree Celsius", "°C", UnitType.Temperature, 1, 0, true),
            new UnitInfo("Degree Fahrenheit", "°F", UnitType.Temperature, 1.8, 32, true),
            new UnitInfo("Kelvin", "K", UnitType.Temperature, 1, 273.15, true),
            new UnitInfo("Meter", "m", UnitType.Length, 1, 0, true),
            new UnitInfo("Centimeter", "cm", UnitType.Length, 100, 0, true),
            new UnitInfo("Millimeter", "mm", UnitType.Length, 1000, 0, true),
            new UnitInfo("Foot", "ft", UnitType.Length, 3.280839895, 0, true),
            new UnitInfo("Inch", "in", UnitType.Length, 39.370078740, 0, true),
            new UnitInfo("Millisiemens per centimeter", "mS/cm", UnitType.Conductivity, 1, 0, true),
            new UnitInfo("Microsiemens per centimeter", "µS/cm", UnitType.Conductivity, 1000, 0, true),
            new UnitInfo("Siemens per meter", "S/m", UnitType.Conductivity, 0.1, 0, true),
            new UnitInfo("Cubic meter per second", "m³/s", UnitType.Flow, 1, 0, true),
            new UnitInfo("Liter per second", "l/s", UnitType.Flow, 1000, 0, true),
            new UnitInfo("Cubic meter per hour", "m³/h", UnitType.Flow, 3600, 0, true),
            new UnitInfo("Liter per minute", "l/min", UnitType.Flow, 60000, 0, true),
            new UnitInfo("Volt", "V", UnitType.Voltage, 1, 0, true),
            new UnitInfo("Millivolt", "mV", UnitType.Voltage, 1000, 0, true),
            new UnitInfo("Newton", "N", UnitType.Force, 1, 0, true),
            new UnitInfo("Kilonewton", "kN", UnitType.Force, 0.001, 0, true),
            new UnitInfo("Cubic meter", "m³", UnitType.Volume, 1, 0, true),
            new UnitInfo("Liter", "l", UnitType.Volume, 1000, 0, true),
            new UnitInfo("Square meter", "m²", UnitType.Area, 1, 0, true),
            new UnitInfo("Square centimeter", "cm²", UnitType.Area, 10000, 0, true),
            new UnitInfo("Meter per square second", "m/s²", UnitType.Gravity, 1, 0, true),
            new UnitInfo("Kilogram per cubic meter", "kg/m³", UnitType.MediumDensity, 1, 0, true),
            new UnitInfo("Gram per cubic centimeter", "g/cm³", UnitType.MediumDensity, 0.001, 0, true),
            new UnitInfo("Degree", "°", UnitType.Angle, 1, 0, true),
            new UnitInfo("Bar", "bar", UnitType.WaterLevel, 1, 0, true),
            new UnitInfo("Millibar", "mbar", UnitType.WaterLevel, 1000, 0, true),
        };

        /// <summary>
        /// Holds at most one unit per UnitType. Entries are replaced but never removed, so once a
        /// unit is set the base-unit fallback no longer applies for that quantity.
        /// </summary>
        private static readonly Dictionary<UnitType, UnitInfo> Current = new Dictionary<UnitType, UnitInfo>();

        public UnitInfo(string fullName, string shortName, UnitType unitType, double factor, double offset, bool isPredefined)
        {
            FullName = fullName;
            ShortName = shortName;
            UnitType = unitType;
            Factor = factor;
            Offset = offset;
            IsPredefined = isPredefined;
        }

        public string FullName { get; }

        public string ShortName { get; }

        public UnitType UnitType { get; }

        public double Factor { get; }

        public double Offset { get; }

        /// <summary>False for a unit the user defined.</summary>
        public bool IsPredefined { get; }

        /// <summary>
        /// Example: 2 bar in psi is 2 * 14.503773773 ≈ 29.0075, and 0 °C in K is 0 * 1 + 273.15 =
        /// 273.15.
        /// </summary>
        public double FromBase(double value) => value * Factor + Offset;

        /// <summary>
        /// This inverts FromBase. Example: 68 °F gives (68 - 32) / 1.8 = 20 °C.
        /// </summary>
        public double ToBase(double value) => (value - Offset) / Factor;

        /// <summary>The predefined units of a quantity, its base unit first.</summary>
        public static UnitInfo[] GetUnits(UnitType unitType) => Predefined.Where(x => x.UnitType == unitType).ToArray();

        /// <summary>The base unit of every quantity.</summary>
        public static UnitInfo[] BaseUnits() => Predefined.GroupBy(x => x.UnitType).Select(x => x.First()).ToArray();

        /// <summary>
        /// The new unit replaces any earlier choice for its UnitType. A null unit fails at
        /// unit.UnitType before anything is stored.
        /// </summary>
        public static void SetCurrentUnit(UnitInfo unit)
        {
            lock (Current)
                Current[unit.UnitType] = unit;
        }

        /// <summary>The unit set for the quantity, else its base unit (null for Unknown).</summary>
        public static UnitInfo CurrentUnit(UnitType unitType)
        {
            // The lock guards only the dictionary; Predefined is never written. A UnitType with no
            // predefined entry, such as Unknown, yields null.
            lock (Current)
                return Current.TryGetValue(unitType, out var unit) ? unit : GetUnits(unitType).FirstOrDefault();
        }

        /// <summary>The current unit of every quantity.</summary>
        public static UnitInfo[] CurrentUnits() => BaseUnits().Select(x => CurrentUnit(x.UnitType)).ToArray();

        /// <summary>Converts a base value to the current unit; a quantity without units stays as is.</summary>
        public static double BaseToCurrent(double value, UnitType unitType) => CurrentUnit(unitType)?.FromBase(value) ?? value;

        /// <summary>
        /// This inverts BaseToCurrent. With mbar set for Pressure, 1013 becomes 1.013 bar; a
        /// quantity without units passes through unchanged.
        /// </summary>
        public static double CurrentToBase(double value, UnitType unitType) => CurrentUnit(unitType)?.ToBase(value) ?? value;
    }
}
