namespace MitaTix.Shared.Entities.Calculations
{
    /// <summary>
    /// A channel calculation; the number is the CalculationTypeId stored in records. The parts
    /// spell some calculations differently; those spellings are second names of one member.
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
        Latitude = 12,

        WaterLevel = HeightOfWater,
        WaterDepth = DepthToWater,
        WaterHeightAbsolute = HeightOfWaterAboveSea,
        Polleni = OverflowPoleni,
        OverflowTriangularPoleni = OverflowPoleni,
        HummelPoleni = OverflowPoleni,
        Thomson = OverflowThomson,
        OverflowTriangularThomson = OverflowThomson,
        ThomsonTriangle = OverflowThomson,
        Venturi = OverflowVenturi
    }
}
