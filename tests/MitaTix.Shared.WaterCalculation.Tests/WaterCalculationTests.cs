/*
 * Compares WaterCalculation.CalculateSeries, given one P1 value of 1.1 and an empty
 * second-pressure list, with the single-value calculators for water level, depth and level above
 * sea.
 */
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.WaterCalculation.WaterCalculation;
using Xunit;

namespace MitaTix.Shared.WaterCalculation.Tests
{
    public class WaterCalculationTests
    {
        [Fact]
        public void SeriesWithoutSecondPressureMatchTheSingleValueCalculators()
        {
            var settings = new WaterCalculationSettingsViewModel { Density = 998.2, Gravity = 9.80665 };
            settings.HeightCalculationSettings.Offset = 0.5;
            settings.DepthCalculationSettings.B = 10;
            settings.HeightAboveSeeLevelCalculationSettings.A = 500;
            settings.HeightAboveSeeLevelCalculationSettings.B = 10;
            var p1 = new List<double> { 1.1 };

            // Single throws unless the series has exactly one value, one for each P1 entry.
            double Series(ChannelType type) => WaterCalculation.WaterCalculation.CalculateSeries(type, settings, p1, new List<double>()).Single();

            Assert.Equal(WaterHeightCalculator.Calculate(1.1, 998.2, 9.80665, 0.5), Series(ChannelType.WaterLevel), 9);
            Assert.Equal(WaterDepthCalculator.Calculate(1.1, 10), Series(ChannelType.WaterDepth), 9);
            // 501.237105 is 500 − 10 + 11.237105, where 11.237105 is 11 × 1.021555 m of water per
            // 0.1 bar at 998.2 kg/m³ and 9.80665 m/s².
            Assert.Equal(501.237105, WaterHeightAboveSeaCalculator.Calculate(1.1, 10, 500), 6);
            Assert.Equal(501.237105, Series(ChannelType.WaterLevelOverSea), 6);
        }
    }
}
