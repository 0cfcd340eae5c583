/*
 * Makes minimal records for the water-calculation tests. Row i takes the i-th entry of every
 * column, in the order of the channels array. RecordId joins the serial and the start ticks, so
 * the same serial with another start gets another id.
 */
using System;
using System.Linq;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.WaterCalculation.Tests
{
    /// <summary>
    /// Builds a record with one row an hour from Start; row i holds the i-th value of each column.
    /// </summary>
    internal static class Records
    {
        public static readonly DateTime Start = new DateTime(2021, 1, 20, 0, 0, 0, DateTimeKind.Utc);

        public static MeasurementFileFormat Build(string serial, DateTime start, ChannelType[] channels, params double?[][] columns)
        {
            // The row count comes from the first column. A shorter later column makes c[i] throw,
            // and an empty first column makes First throw.
            var body = Enumerable.Range(0, columns[0].Length)
                .Select(i => new Measurements { Time = start.AddHours(i), Values = columns.Select(c => c[i]).ToArray() }).ToList();
            return new MeasurementFileFormat
            {
                Header = new MeasurementFileFormatHeader
                {
                    RecordId = serial + "_" + start.Ticks,
                    UniqueSerialNumber = serial,
                    MeasurementDefinitionsInBody = channels.Select(x => (int)x).ToArray(),
                    FirstMeasurementUTC = body.First().Time,
                    LastMeasurementUTC = body.Last().Time
                },
                Body = body
            };
        }
    }
}
