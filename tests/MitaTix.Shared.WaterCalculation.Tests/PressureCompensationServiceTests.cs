/*
 * Exercises PressureCompensationService on a water record with P1 and T rows an hour apart and an
 * air record whose barometric rows lie two hours apart. PreviewCompensation returns, for each
 * water row, the air value at that time and the compensated difference, together with any
 * warnings. CompensateMeasurement returns a record with two more channels and a new id. The tests
 * cover straight-line interpolation, an air record from another day, water below air, and a
 * channel that is not in the record.
 */
using System;
using System.Linq;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.WaterCalculation.Compensation;
using Xunit;

namespace MitaTix.Shared.WaterCalculation.Tests
{
    public class PressureCompensationServiceTests
    {
        private readonly IPressureCompensationService _service = new PressureCompensationService();

        private static MeasurementFileFormat Water(params double?[] pressures) =>
            Records.Build("WATER", Records.Start, new[] { ChannelType.P1, ChannelType.T }, pressures, pressures.Select(x => (double?)8).ToArray());

        // Air pressure every second hour: the water rows between fall between air rows.
        private static MeasurementFileFormat Air(DateTime start, params double?[] pressures)
        {
            var air = Records.Build("AIR", start, new[] { ChannelType.Input103Barometric }, pressures);
            // Build spaces rows an hour apart; doubling each row's distance from start puts them
            // at 0, 2, 4 h. LastMeasurementUTC is reset because Build took it from the hourly
            // times.
            air.Body.ForEach(x => x.Time = start.AddHours(2 * (x.Time - start).TotalHours));
            air.Header.LastMeasurementUTC = air.Body.Last().Time;
            return air;
        }

        [Fact]
        public void CompensatesWaterAgainstInterpolatedAirPressureAndStoresItAsANewRecord()
        {
            var water = Water(1.61, 1.62, 1.63, 1.64, 1.65);
            // The air values at 0, 2 and 4 h interpolate to 1.12 at 1 h and 1.14 at 3 h. The water
            // minus the air is therefore 0.5 in every row.
            var air = Air(Records.Start, 1.11, 1.13, 1.15);

            var preview = _service.PreviewCompensation(water, air, ChannelType.P1, ChannelType.Input103Barometric);

            Assert.Equal(new[] { 1.11, 1.12, 1.13, 1.14, 1.15 }, preview.CompensationValues.Select(x => Math.Round(x.Baro.Value, 9)));
            Assert.All(preview.CompensationValues, x => Assert.Equal(0.5, x.CompensatedBaro.Value, 9));
            // Above 1.1 bar the air record is not taken for an air pressure.
            Assert.Equal(CompensationWarningType.UnrealisticAirPressure, Assert.Single(preview.Warnings).WarningType);

            var oldId = water.Header.RecordId;
            var compensated = _service.CompensateMeasurement(water, air, ChannelType.P1, ChannelType.Input103Barometric, true, true);

            Assert.NotEqual(oldId, compensated.Header.RecordId);
            // The air value and the compensated value are appended as two new channels after P1
            // and T.
            Assert.Equal(new[] { (int)ChannelType.P1, (int)ChannelType.T, (int)ChannelType.Input102BaroRelativ, (int)ChannelType.Input101CompensatedRelative }, compensated.Header.MeasurementDefinitionsInBody);
            // Row 2, at 2 h, holds water 1.63, temperature 8, air 1.13 taken straight from an air
            // row, and 1.63 − 1.13 = 0.5.
            Assert.Equal(new double?[] { 1.63, 8, 1.13, 0.5 }, compensated.Body[2].Values.Select(x => (double?)Math.Round(x.Value, 9)));
            var info = compensated.Header.CompensationSourcesInfo.Single();
            Assert.Equal("AIR", info.SourceUniqueSerialNumber);
            Assert.Equal(new[] { (int)ChannelType.Input102BaroRelativ, (int)ChannelType.Input101CompensatedRelative }, info.GeneratedMeasurementDefinitionIds);
        }

        [Fact]
        public void TwoAirPressuresAreJoinedByALine()
        {
            // Air values of 1.0 at 0 h and 1.02 at 2 h give 1.01 at 1 h. Against 1.5 of water,
            // that leaves 0.5, 0.49 and 0.48.
            var preview = _service.PreviewCompensation(Water(1.5, 1.5, 1.5), Air(Records.Start, 1.0, 1.02), ChannelType.P1, ChannelType.Input103Barometric);

            Assert.Equal(new[] { 0.5, 0.49, 0.48 }, preview.CompensationValues.Select(x => Math.Round(x.CompensatedBaro.Value, 9)));
        }

        [Fact]
        public void AirRecordOfAnotherTimeIsHeldAtItsNearestValueAndWarned()
        {
            // The air record starts a day later, so every water row lies before it and takes its
            // first value, 1.0.
            var preview = _service.PreviewCompensation(Water(1.5, 1.5), Air(Records.Start.AddDays(1), 1.0, 1.01, 1.02), ChannelType.P1, ChannelType.Input103Barometric);

            Assert.All(preview.CompensationValues, x => Assert.Equal(1.0, x.Baro));
            Assert.Equal(CompensationWarningType.SeparateTimeFrame, Assert.Single(preview.Warnings).WarningType);
        }

        [Fact]
        public void WaterPressureBelowAirPressureIsWarned()
        {
            // The 0.9 water row lies below the 1.0 air pressure, and the three rows give one
            // PressureRange warning between them.
            var preview = _service.PreviewCompensation(Water(1.5, 0.9, 1.5), Air(Records.Start, 1.0, 1.0), ChannelType.P1, ChannelType.Input103Barometric);

            Assert.Equal(CompensationWarningType.PressureRange, Assert.Single(preview.Warnings).WarningType);
        }

        [Fact]
        public void ChannelMissingFromTheRecordIsRefused()
        {
            var water = Water(1.5, 1.5);

            // The air record holds only Input103Barometric, so asking for Input102BaroRelativ is
            // refused. The water header is left with its two channels.
            Assert.Throws<ArgumentException>(() => _service.CompensateMeasurement(water, Air(Records.Start, 1.0, 1.0), ChannelType.P1, ChannelType.Input102BaroRelativ, false, true));
            Assert.Equal(2, water.Header.MeasurementDefinitionsInBody.Length);
        }
    }
}
