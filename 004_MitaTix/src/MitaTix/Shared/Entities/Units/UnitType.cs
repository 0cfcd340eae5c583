namespace MitaTix.Shared.Entities.Units
{
    /// <summary>
    /// A physical quantity. Values are stored in its base unit: Pressure bar, Temperature °C,
    /// Length m, Conductivity mS/cm, Flow m³/s, Voltage V, Force N, Volume m³, Area m²,
    /// Gravity m/s², MediumDensity kg/m³, Angle °, WaterLevel bar (a water column given as the
    /// pressure it exerts).
    /// </summary>
    public enum UnitType
    {
        Unknown = 0,
        Pressure = 1,
        Temperature = 2,
        Length = 3,
        Conductivity = 4,
        Flow = 5,
        Voltage = 6,
        Force = 7,
        Volume = 8,
        Area = 9,
        Gravity = 10,
        MediumDensity = 11,
        Angle = 12,
        WaterLevel = 13
    }
}
