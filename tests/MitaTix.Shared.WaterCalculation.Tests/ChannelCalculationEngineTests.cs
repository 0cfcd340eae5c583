/*
 * Checks ChannelCalculationEngine on small hourly records with water pressure in P1, air pressure
 * in P2 and temperature fixed at 8 in T. Each test sets up a calculation model, turns it into a
 * stored calculation with GetBase, and then either puts it in the header for CalculateChannels or
 * passes it to CalculateChannel. The results are compared after rounding. The Pressure helper sets
 * the channels, the compensation flag, the density and the gravity that every pressure-based model
 * here needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.ChannelCalculation;
using Xunit;

namespace MitaTix.Shared.WaterCalculation.Tests
{
    public class ChannelCalculationEngineTests
    {
        // 0.1 bar of water (998.2 kg/m³, 9.80665 m/s²) stands 1.02156 m high.
        private const double MetresPerDeciBar = 1.0215550119995;

        /// <summary>
        /// The order matters: Channels[0] is P1 and Channels[1] is P2, matching the column order of
        /// Record.
        /// </summary>
        private static readonly ChannelInfo[] Channels = { ChannelInfo.GetChannelInfo((int)ChannelType.P1), ChannelInfo.GetChannelInfo((int)ChannelType.P2), ChannelInfo.GetChannelInfo((int)ChannelType.T) };

        // Water pressure in P1, air pressure in P2, temperature in T.
        private static MeasurementFileFormat Record(double?[] water, double?[] air) =>
            Records.Build("LEVEL", Records.Start, new[] { ChannelType.P1, ChannelType.P2, ChannelType.T }, water, air, water.Select(x => (double?)8).ToArray());

        private static T Pressure<T>(T model, bool compensate) where T : PressureChannelCalculationModelBase
        {
            model.HydrostaticPressureChannel = Channels[0];
            model.BarometricPressureChannel = Channels[1];
            model.UseBarometricPressureToCompensate = compensate;
            model.Density = 998.2;
            model.Gravity = 9.80665;
            return model;
        }

        private static void AssertValues(IEnumerable<double?> expected, Dictionary<DateTime, double?> actual)
        {
            // Both sides are rounded to 6 places and nulls stay null. The dictionary's values are
            // compared in enumeration order, so the counts must match as well.
            Assert.Equal(expected.Select(x => x.HasValue ? Math.Round(x.Value, 6) : (double?)null), actual.Values.Select(x => x.HasValue ? Math.Round(x.Value, 6) : (double?)null));
        }

        [Fact]
        public void CalculatesTheLevelChannelsStoredInTheRecord()
        {
            var record = Record(new double?[] { 1.1, 1.2, 1.1, 1.1 }, new double?[] { 1.0, 1.0, null, 1.0 });
            // Compensated against P2, 1.1 − 1.0 bar gives one MetresPerDeciBar, plus the 0.5
            // offset.
            var height = Pressure(new HeightOfWaterChannelCalculationModel(Channels), true);
            height.Offset = 0.5;
            // ToDate is Start + 2 h, so the rows at 0, 1 and 2 h are kept and the row at 3 h is
            // dropped. The 2 h row is null because its air value is missing.
            height.ToDate = Records.Start.AddHours(2);
            // Without compensation the full 1.1 bar counts, 11 × MetresPerDeciBar, on top of 500 −
            // 10. So the missing air value does not blank the third row here.
            var aboveSea = Pressure(new HeightOfWaterAboveSeaChannelCalculationModel(Channels), false);
            aboveSea.AbsoluteHeight = 500;
            aboveSea.InstallationLength = 10;
            // Depth is the installation length minus the water column, so the row without air
            // pressure gives null.
            var depth = Pressure(new DepthToWaterChannelCalculationModel(Channels), true);
            depth.InstallationLength = 10;
            record.Header.ChannelCalculations = new List<MeasurementFileFormatChannelCalculation> { height.GetBase(), aboveSea.GetBase(), depth.GetBase() };

            // The test reads the per-calculation dictionaries by position, in the order the
            // calculations were added.
            var result = ChannelCalculationEngine.CalculateChannels(record, UnitInfo.CurrentUnits()).Values.ToList();

            // The row without air pressure has no level; the row after ToDate none at all.
            AssertValues(new double?[] { MetresPerDeciBar + 0.5, 2 * MetresPerDeciBar + 0.5, null }, result[0]);
            AssertValues(new double?[] { 490 + 11 * MetresPerDeciBar, 490 + 12 * MetresPerDeciBar, 490 + 11 * MetresPerDeciBar, 490 + 11 * MetresPerDeciBar }, result[1]);
            AssertValues(new double?[] { 10 - MetresPerDeciBar, 10 - 2 * MetresPerDeciBar, null, 10 - MetresPerDeciBar }, result[2]);
        }

        [Fact]
        public void OverflowFlowsOnlyWhileTheWaterIsOverTheWall()
        {
            // Wall at 0.1 bar of water; the water stands 0.05 bar below it, 0.05 bar over it, or is not known.
            var record = Record(new double?[] { 1.05, 1.15, null }, new double?[] { 1.0, 1.0, 1.0 });
            var poleni = Pressure(new OverflowPoleniChannelCalculationModel(Channels), true);
            poleni.WallHeight = 0.1;
            poleni.FormWidth = 2;
            poleni.FormFactor = 0.6;

            var flow = ChannelCalculationEngine.CalculateChannel(record, poleni.GetBase(), UnitInfo.CurrentUnits());

            // Q = 2/3 × 0.6 × 2 m × √(2g) × (0.5108 m)^1.5
            AssertValues(new double?[] { 0, 1.293341, null }, flow);
        }

        [Fact]
        public void EachCalculationTypeUsesItsOwnFormula()
        {
            // 1.15 − 1.0 gives 0.15 bar, or 1.5323 m of water. Thomson measures its head above the
            // 0.1 wall, which is 0.5108 m. Venturi has no wall, so it uses the full 1.5323 m.
            var record = Record(new double?[] { 1.15 }, new double?[] { 1.0 });
            var thomson = Pressure(new OverflowThomsonChannelCalculationModel(Channels), true);
            thomson.WallHeight = 0.1;
            thomson.FormAngle = 90;
            thomson.FormFactor = 0.6;
            var venturi = Pressure(new OverflowVenturiChannelCalculationModel(Channels), true);
            venturi.FormWidth = 2;
            venturi.FormFactor = 0.9;
            var force = Pressure(new ForceChannelCalculationModel(Channels), true);
            force.Area = 2;
            var tank = Pressure(new TankChannelCalculationModel(null), true);
            tank.Area = 3;
            record.Header.ChannelCalculations = new List<MeasurementFileFormatChannelCalculation> { thomson.GetBase(), venturi.GetBase(), force.GetBase(), tank.GetBase() };

            // Each calculation yields one value for the one row. Single and .Value throw if a
            // calculation returns none or null.
            var result = ChannelCalculationEngine.CalculateChannels(record, UnitInfo.CurrentUnits()).Values.Select(x => Math.Round(x.Values.Single().Value, 6));

            // Thomson 8/15 × 0.6 × tan 45° × √(2g) × h^2.5; Venturi 0.9 × 2 m × 2/3 × √(2g/3) × h^1.5;
            // 0.15 bar on 2 m² is 30000 N; 3 m² under 1.53 m of water hold 4.6 m³.
            Assert.Equal(new[] { 0.264244, 5.820033, 30000, Math.Round(3 * 1.5 * MetresPerDeciBar, 6) }, result);
        }

        [Fact]
        public void OffsetIsGivenInTheUnitTheChannelIsShownIn()
        {
            var record = Record(new double?[] { 1.1 }, new double?[] { 1.0 });
            // The source is P2, holding 1.0 bar. The 50 is read in mbar because the units passed
            // in contain only mbar, so 0.05 bar is added to give 1.05.
            var offset = new OffsetChannelCalculationModel(Channels) { SourceChannel = Channels[1], Offset = 50 };
            var millibar = UnitInfo.GetUnits(UnitType.Pressure).Single(x => x.ShortName == "mbar");

            var result = ChannelCalculationEngine.CalculateChannel(record, offset.GetBase(), new[] { millibar });

            AssertValues(new double?[] { 1.05 }, result);
        }

        [Fact]
        public void MissingChannelGivesNoValues()
        {
            // This record holds only P1, while the compensating height model also needs P2, so
            // nothing is calculated.
            var record = Records.Build("LEVEL", Records.Start, new[] { ChannelType.P1 }, new double?[] { 1.1 });
            var height = Pressure(new HeightOfWaterChannelCalculationModel(Channels), true);

            Assert.Empty(ChannelCalculationEngine.CalculateChannel(record, height.GetBase(), UnitInfo.CurrentUnits()));
        }
    }
}
