namespace MitaTix.Shared.Entities.Calculations
{
    /// <summary>
    /// A channel calculation; the number is the CalculationTypeId stored in records.
    /// </summary>
    public enum CalculationType
    {
        Unknown = 0,
        HeightOfWater = 1,
        DepthToWater = 2,
        HeightOfWaterAboveSea = 3,
        Offset = 4,
        OverflowPoleni = 5,
        OverflowThomson = 6,
        OverflowVenturi = 7,
        Force = 8,
        Tank = 9,
        Salinity = 10,
        Temperature = 11,
        Latitude = 12
    }
}
