/*
 * Computes a water depth from one pressure reading by delegating to
 * DepthToWaterCalculator.CalculateSingleCompensated. The short overload fills in the default
 * density, gravity and an offset of 0, and a null result comes back as 0.
 */
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;

namespace MitaTix.Shared.WaterCalculation.WaterCalculation
{
    public static class WaterDepthCalculator
    {
        public static double Calculate(double pressure, double installationLength, double density, double gravity, double offset)
        {
            // The callee takes the offset before density and gravity, with the installation length
            // last, so the arguments are reordered here.
            return DepthToWaterCalculator.CalculateSingleCompensated(pressure, offset, density, gravity, installationLength).GetValueOrDefault();
        }

        public static double Calculate(double pressure, double installationLength)
        {
            return Calculate(pressure, installationLength, DefaultDensity, DefaultGravity, DefaultOffset);
        }

        private static double DefaultDensity = 998.2;
        private static double DefaultGravity = 9.80665;
        private static double DefaultOffset = 0;

    }
}
