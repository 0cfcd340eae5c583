namespace MitaTix.Shared.Entities.Calculations
{
    /// <summary>The water level a device computes itself (its channels mH20 E, F, G).</summary>
    public enum WaterLevelCalculationType
    {
        HeightOfWater = 1,
        DepthToWater = 2,
        HeightOfWaterAboveSea = 3
    }
}
