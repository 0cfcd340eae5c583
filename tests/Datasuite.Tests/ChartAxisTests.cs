/*
 * Sets one AxisSettings bound past the other, first with a negative and then with a zero other
 * bound, and checks that the minimum still ends up below the maximum.
 */
using Datasuite.Models.ChartSettings;
using MitaTix.Shared.Entities.Units;
using Xunit;

namespace Datasuite.Tests
{
    public class ChartAxisTests
    {
        [Fact]
        public void AxisBoundEnteredPastANegativeOrZeroOtherBoundIsMovedBelowOrAboveIt()
        {
            // A water level below the sensor reads negative; the chart's axis fields take any bounds.
            foreach (var other in new[] { -100.0, 0.0 })
            {
                // Object initializers run in order, so Maximum is set before Minimum, and Minimum
                // then lands 50 above it (−50 when other is −100).
                var axis = new AxisSettings(false, false, true, UnitType.Length) { Maximum = other, Minimum = other + 50 };
                Assert.True(axis.Minimum < axis.Maximum);
                axis = new AxisSettings(false, false, true, UnitType.Length) { Minimum = other, Maximum = other - 50 };
                Assert.True(axis.Maximum > axis.Minimum);
            }
        }
    }
}
