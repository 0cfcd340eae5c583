/*
 * Round-trips measurement records and channel calculations through Newtonsoft.Json. GetBase turns
 * a calculation model into a MeasurementFileFormatChannelCalculation with string parameters, and
 * passing that base to the model constructor rebuilds it. Reading needs
 * CalculationParameterJsonConverter to map the parameter keys back to CalculationParameter values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using Newtonsoft.Json;
using Xunit;

namespace MitaTix.Shared.Entities.Tests
{
    public class RecordFileTests
    {
        [Fact]
        public void RecordWrittenAndReadBackKeepsHeaderChannelsValuesAndCalculations()
        {
            // FromDate and ToDate use different DateTimeKinds. The later Equal checks compare
            // ticks, not Kind.
            var depth = new DepthToWaterChannelCalculationModel(ChannelInfo.GetChannels())
            {
                HydrostaticPressureChannel = ChannelInfo.GetChannelInfo((int)ChannelType.P1),
                InstallationLength = 12.5,
                FromDate = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc),
                ToDate = new DateTime(2024, 3, 1, 18, 15, 0, DateTimeKind.Local)
            };
            var record = new MeasurementFileFormat
            {
                Header = new MeasurementFileFormatHeader
                {
                    RecordId = "10.2-77_1",
                    DeviceType = "10.2",
                    UniqueSerialNumber = "10.2-77",
                    FirstMeasurementUTC = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc),
                    MeasurementDefinitionsInBody = new[] { (int)ChannelType.P1, (int)ChannelType.T },
                    ChannelCalculations = new List<MeasurementFileFormatChannelCalculation> { depth.GetBase() }
                },
                Body = new List<Measurements>
                {
                    new Measurements { Time = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc), Values = new double?[] { 1.0125, null } }
                }
            };

            var json = JsonConvert.SerializeObject(record);
            // The converter is passed only for reading, while writing uses the default settings.
            var read = JsonConvert.DeserializeObject<MeasurementFileFormat>(json, new CalculationParameterJsonConverter());

            // Header must appear before Body in the JSON text.
            Assert.True(json.IndexOf("\"Header\":", StringComparison.Ordinal) < json.IndexOf("\"Body\":", StringComparison.Ordinal));
            Assert.Equal("10.2-77_1", read.Header.RecordId);
            Assert.Equal(record.Header.MeasurementDefinitionsInBody, read.Header.MeasurementDefinitionsInBody);
            Assert.Equal(record.Header.FirstMeasurementUTC, read.Header.FirstMeasurementUTC);
            // A null channel value comes back as null, not as zero.
            Assert.Equal(new double?[] { 1.0125, null }, read.Body[0].Values);
            var readDepth = new DepthToWaterChannelCalculationModel(read.Header.ChannelCalculations[0]);
            Assert.Equal(ChannelType.P1, readDepth.HydrostaticPressureChannel.ChannelType);
            Assert.Equal(12.5, readDepth.InstallationLength);
            Assert.Equal(depth.FromDate, readDepth.FromDate);
            Assert.Equal(depth.ToDate, readDepth.ToDate);
            // The rebuilt model reports WaterDepth as the channel it produces.
            Assert.Equal(ChannelType.WaterDepth, readDepth.ChannelInfo.ChannelType);
        }

        [Fact]
        public void ParametersReadFromNumberKeysAndUnknownKeysAreSkipped()
        {
            // Keys may be numeric ids or parameter names. NotAParameter is no known name and 999
            // is no known id, so both are dropped.
            const string json = "{\"CalculationTypeId\":5,\"CalculationParameters\":{\"9\":\"0.25\",\"FormWidth\":\"2\",\"NotAParameter\":\"x\",\"999\":\"y\"}}";

            var calculation = JsonConvert.DeserializeObject<MeasurementFileFormatChannelCalculation>(json, new CalculationParameterJsonConverter());

            // Only 9 and FormWidth remain, and the numeric key 9 is read back as WallHeight.
            Assert.Equal(2, calculation.CalculationParameters.Count);
            var poleni = new OverflowPoleniChannelCalculationModel(calculation);
            Assert.Equal(0.25, poleni.WallHeight);
            Assert.Equal(2, poleni.FormWidth);
        }

        [Fact]
        public void ParametersAreStoredCultureIndependent()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes 22.5 as 22,5, so the expected "22.5" shows that the stored text
                // ignores the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var stored = new OverflowThomsonChannelCalculationModel(ChannelInfo.GetChannels()) { FormAngle = 22.5, Density = 1000.5 }.GetBase();

                Assert.Equal("22.5", stored.CalculationParameters[CalculationParameter.FormAngle]);
                // Reading back under the same culture still yields 1000.5, so parsing is culture
                // independent too.
                Assert.Equal(1000.5, new OverflowThomsonChannelCalculationModel(stored).Density);
            }
            finally
            {
                // Culture is set per thread, so restoring it keeps de-DE out of later tests that
                // run on this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
