/*
 * Computes a water height from one pressure reading through
 * HeightOfWaterCalculator.CalculateSingleCompensated. The short overload uses the default density,
 * gravity and an offset of 0, and a null result comes back as 0.
 */
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;

namespace MitaTix.Shared.WaterCalculation.WaterCalculation
{
    public static class WaterHeightCalculator
    {
        public static double Calculate(double pressure, double density, double gravity, double offset)
        {
            // The offset goes second here, ahead of density and gravity, unlike this method's own
            // parameter order.
            return HeightOfWaterCalculator.CalculateSingleCompensated(pressure, offset, density, gravity).GetValueOrDefault();
        }

        public static double Calculate(double pressure)
        {
            return Calculate(pressure, DefaultDensity, DefaultGravity, DefaultOffset);
        }

        private static double DefaultDensity = 998.2;
        private static double DefaultGravity = 9.80665;
        private static double DefaultOffset = 0;

    }
}
