/*
 * Builds the fixed records and channel calculations that the export tests pass to the export
 * service. Record turns a list of pressures into rows of P1 and T values and fills a header whose
 * first and last times come from those rows. Its ChannelCalculations list starts empty. Poleni and
 * WaterLevel each return a calculation on P1 that a test adds to that list or puts on the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Export.Tests
{
    /// <summary>Records of a LEO 5 with the channels P1 (bar) and T (°C).</summary>
    internal static class Records
    {
        /// <summary>
        /// Every row time is Start plus an offset, so tests can assert literal timestamps. The
        /// report test expects them shown one hour later, which matches the Europe/Zurich zone set
        /// in the header for March.
        /// </summary>
        internal static readonly DateTime Start = new DateTime(2024, 3, 5, 14, 5, 9, DateTimeKind.Utc);

        /// <summary>Rows every 10 s from <see cref="Start"/> (or at the given offsets); the second row has no temperature.</summary>
        internal static MeasurementFileFormat Record(double[] pressures, TimeSpan[] offsets = null, string uniqueSerialNumber = "30.1-1234")
        {
            // By default the offsets are 0, 10, 20 s and so on. A given offsets array needs at
            // least as many entries as there are pressures, or offsets[i] throws.
            offsets = offsets ?? pressures.Select((p, i) => TimeSpan.FromSeconds(10 * i)).ToArray();
            // Values follow the order of MeasurementDefinitionsInBody, P1 then T. For pressures
            // {0.05, 0.15, 0.05} the rows are [0.05, 12.5], [0.15, null], [0.05, 14.5].
            var body = pressures.Select((p, i) => new Measurements
            {
                Time = Start + offsets[i],
                Values = new double?[] { p, i == 1 ? (double?)null : 12.5 + i }
            }).ToList();
            // First and Last throw on an empty pressures array, so a record needs at least one
            // row. The empty ChannelCalculations list is there so that callers can Add to it.
            return new MeasurementFileFormat
            {
                Header = new MeasurementFileFormatHeader
                {
                    DeviceName = "LEO-5",
                    SerialNumber = "1234",
                    UniqueSerialNumber = uniqueSerialNumber,
                    DeviceType = "30.1",
                    IanaTimeZoneName = "Europe/Zurich",
                    MeasurementDefinitionsInBody = new[] { (int)ChannelType.P1, (int)ChannelType.T },
                    FirstMeasurementUTC = body.First().Time,
                    LastMeasurementUTC = body.Last().Time,
                    CustomAttributes = new MeasurementFileFormatCustomAttributes { RecordName = "Well 7", RecordNotes = "Spring flood" },
                    ChannelCalculations = new List<MeasurementFileFormatChannelCalculation>()
                },
                Body = body
            };
        }

        /// <summary>A Poleni weir on P1 whose wall is the water column of 0.1 bar.</summary>
        internal static MeasurementFileFormatChannelCalculation Poleni()
        {
            // Parameters are stored as strings keyed by CalculationParameter. Pressure1Channel
            // holds P1's numeric id as text. FormWidth "1.5" is what the report test later finds
            // printed as "1.5 m".
            return new MeasurementFileFormatChannelCalculation
            {
                CalculationTypeId = (int)CalculationType.OverflowPoleni,
                ChannelInfo = new ChannelInfo { Name = "Weir flow", Description = "Outlet weir", UnitType = Entities.Units.UnitType.Flow },
                CalculationParameters = new Dictionary<CalculationParameter, string>
                {
                    [CalculationParameter.Pressure1Channel] = ((int)ChannelType.P1).ToString(),
                    [CalculationParameter.Pressure2Enabled] = "False",
                    [CalculationParameter.Height] = "0.1",
                    [CalculationParameter.FormWidth] = "1.5",
                    [CalculationParameter.FormularFactor] = "0.6",
                    [CalculationParameter.Density] = "998.2",
                    [CalculationParameter.Gravity] = "9.80665",
                    [CalculationParameter.Offset] = "0"
                }
            };
        }

        /// <summary>A water level from P1.</summary>
        internal static MeasurementFileFormatChannelCalculation WaterLevel()
        {
            // This calculation has no wall height or form width. The report test uses it as a
            // calculation that is not an overflow, which Report must refuse.
            return new MeasurementFileFormatChannelCalculation
            {
                CalculationTypeId = (int)CalculationType.HeightOfWater,
                ChannelInfo = ChannelInfo.GetChannelInfo((int)ChannelType.WaterLevel),
                CalculationParameters = new Dictionary<CalculationParameter, string>
                {
                    [CalculationParameter.Pressure1Channel] = ((int)ChannelType.P1).ToString(),
                    [CalculationParameter.Pressure2Enabled] = "False",
                    [CalculationParameter.Density] = "998.2",
                    [CalculationParameter.Gravity] = "9.80665",
                    [CalculationParameter.Offset] = "0"
                }
            };
        }
    }
}
