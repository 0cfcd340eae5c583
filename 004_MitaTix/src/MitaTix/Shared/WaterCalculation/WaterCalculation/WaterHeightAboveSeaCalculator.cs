/*
 * Computes a water height above sea from one pressure reading through
 * HeightOfWaterAboveSeaCalculator.CalculateSingleCompensated. The short overload uses the default
 * density, gravity and an offset of 0, and a null result comes back as 0.
 */
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;

namespace MitaTix.Shared.WaterCalculation.WaterCalculation
{
    public static class WaterHeightAboveSeaCalculator
    {
        public static double Calculate(double pressure, double installationLength, double heightOfWellhead, double density, double gravity, double offset)
        {
            // The callee expects the offset second, then density and gravity, and finally
            // installation length and wellhead height.
            return HeightOfWaterAboveSeaCalculator.CalculateSingleCompensated(pressure, offset, density, gravity, installationLength, heightOfWellhead).GetValueOrDefault();
        }

        public static double Calculate(double pressure, double installationLength, double heightOfWellhead)
        {
            return Calculate(pressure, installationLength, heightOfWellhead, DefaultDensity, DefaultGravity, DefaultOffset);
        }

        private static double DefaultDensity = 998.2;
        private static double DefaultGravity = 9.80665;
        private static double DefaultOffset = 0;

    }
}
