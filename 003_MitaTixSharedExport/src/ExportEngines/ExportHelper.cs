using System;
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.Export.ExportEngines.AquaInfo;
using MitaTix.Shared.Export.ExportEngines.Csv;
using MitaTix.Shared.Export.ExportEngines.Excel;
using MitaTix.Shared.Export.ExportEngines.Hydras;
using MitaTix.Shared.Export.ExportEngines.KOLIBRI;
using MitaTix.Shared.WaterCalculation.ChannelCalculation;
using Syncfusion.XlsIO;

namespace MitaTix.Shared.Export.ExportEngines
{
    /// <summary>
    /// Engine lookup and the data table that the table-based engines write.
    /// </summary>
    internal static class ExportHelper
    {
        /// <summary>
        /// Gets a new export engine for the file type; a type no engine writes throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static IExportEngine GetExportEngineOfFileType(Filetype fileType)
        {
            switch (fileType)
            {
                case Filetype.Csv:
                    return new CsvExportEngine();
                case Filetype.Excel:
                    return new ExcelExportEngine();
                case Filetype.AquaInfo:
                    return new AquaInfoExportEngine();
                case Filetype.Hydras:
                    return new HydrasExportEngine();
                case Filetype.GarvizaMeasurementFileFormat:
                    return new KolibriExportEngine();
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileType), fileType, "No export engine for this file type.");
            }
        }

        /// <summary>
        /// Builds the table of the request: row 0 holds the column names, then one row per distinct
        /// time in ascending order. Columns: running number, time in the header's time zone, UTC
        /// time, the measured channels in request order, then the calculations in request order.
        /// Values are boxed doubles (null where there is none) converted from the base unit to the
        /// preferred unit of their type and rounded to the decimals of that type (5 where none is
        /// set). With meta info a column name reads "Name [unit] - Device",
        /// without it "Name", a line break and "[unit]".
        /// </summary>
        internal static object[,] CreateDataTable(IExportRequest request, IExportPreferences preferences, bool includeMetaInfo)
        {
            var header = request.Measurement.Header;
            var units = preferences.CustomUnits.ToArray();
            var channels = request.Channels.ToList();
            var calculations = request.ChannelCalculations?.ToList() ?? new List<MeasurementFileFormatChannelCalculation>();
            // The engine replaces the body by its distinct, time-ordered copy.
            var calculated = calculations.Select(c => ChannelCalculationEngine.CalculateChannel(request.Measurement, c, units)).ToList();
            var rows = request.Measurement.Body.GroupBy(m => m.Time).Select(g => g.First()).OrderBy(m => m.Time).ToList();
            var columns = channels.Select(c => Array.IndexOf(header.MeasurementDefinitionsInBody, c.MeasurementDefinitionId)).ToList();
            var channelUnits = channels.Select(c => Unit(units, c.UnitType)).ToList();
            var calculationUnits = calculations.Select(c => Unit(units, c.ChannelInfo?.UnitType ?? UnitType.Unknown)).ToList();
            var channelDecimals = channels.Select(c => ExportHelperBase.FilterDecimals(preferences.DecimalPlaces, c.UnitType)).ToList();
            var calculationDecimals = calculations.Select(c => ExportHelperBase.FilterDecimals(preferences.DecimalPlaces, c.ChannelInfo?.UnitType ?? UnitType.Unknown)).ToList();
            var dateTimeHelper = new DateTimeHelper(header.IanaTimeZoneName);

            var table = new object[rows.Count + 1, 3 + channels.Count + calculations.Count];
            table[0, 0] = "No";
            table[0, 1] = $"Time ({header.IanaTimeZoneName})";
            table[0, 2] = "Time (UTC)";
            for (var c = 0; c < channels.Count; c++)
            {
                table[0, 3 + c] = ColumnName(channels[c].Name, channelUnits[c], header.DeviceName, includeMetaInfo);
            }
            for (var c = 0; c < calculations.Count; c++)
            {
                table[0, 3 + channels.Count + c] = ColumnName(calculations[c].ChannelInfo?.Name, calculationUnits[c], header.DeviceName, includeMetaInfo);
            }

            for (var r = 0; r < rows.Count; r++)
            {
                var time = rows[r].Time;
                table[r + 1, 0] = r + 1;
                table[r + 1, 1] = dateTimeHelper.LocalizeDateTime(time);
                table[r + 1, 2] = time;
                for (var c = 0; c < channels.Count; c++)
                {
                    var values = rows[r].Values;
                    var value = columns[c] >= 0 && values != null && columns[c] < values.Length ? values[columns[c]] : null;
                    table[r + 1, 3 + c] = Convert(value, channelUnits[c], channelDecimals[c]);
                }
                for (var c = 0; c < calculations.Count; c++)
                {
                    double? value = null;
                    calculated[c]?.TryGetValue(time, out value);
                    table[r + 1, 3 + channels.Count + c] = Convert(value, calculationUnits[c], calculationDecimals[c]);
                }
            }

            return table;
        }

        /// <summary>
        /// Adds a hidden, auto-sized comment to a cell.
        /// </summary>
        internal static void CreateComment(IWorksheet sheet, string cellReference, string text)
        {
            var comment = sheet[cellReference].AddComment();
            comment.Text = text;
            comment.AutoSize = true;
            comment.IsVisible = false;
        }

        private static UnitInfo Unit(IEnumerable<UnitInfo> units, UnitType unitType)
        {
            return unitType == UnitType.Unknown ? null : units.FirstOrDefault(u => u?.UnitType == unitType);
        }

        private static object Convert(double? value, UnitInfo unit, int decimals)
        {
            return value.HasValue ? (object)Math.Round(unit?.FromBase(value.Value) ?? value.Value, decimals) : null;
        }

        private static string ColumnName(string name, UnitInfo unit, string deviceName, bool includeMetaInfo)
        {
            var unitText = unit == null ? string.Empty : $"[{unit.ShortName}]";
            return includeMetaInfo
                ? $"{name}{(unit == null ? string.Empty : " " + unitText)} - {deviceName}"
                : $"{name}{(unit == null ? string.Empty : "\n" + unitText)}";
        }
    }

    internal abstract partial class ExportHelperBase
    {
        /// <summary>
        /// Extension, with its dot, of the files a derived engine writes.
        /// </summary>
        protected string _extension;
    }
}
