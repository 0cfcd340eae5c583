/*
 * Builds an .xlsx workbook for a measurement. The "Data" sheet holds an info block in rows 1 to 9,
 * a styled header in row 10 and the value table from row 11 down. A second "Calculation Settings"
 * sheet is added when any water-type calculation is present, and its calculated-channel headers
 * get a note pointing to it. The thread culture is switched to the requested number culture for
 * the whole run and restored on exit, and file errors are rethrown as ExportFailedException.
 */
using System;
using System.IO;
using System.Linq;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Export.Exceptions;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;

namespace MitaTix.Shared.Export.ExportEngines.Excel
{
    internal class ExcelExportEngine : ExportEngineBase
    {
        private const string GeneralDatetimeFormat = "yyyy-MM-dd HH:mm:ss.000";
        private const string UtcDatetimeFormat = "yyyy-MM-ddTHH:mm:ss.000Z";


        /// <summary>
        /// Every cell assignment below runs under the culture chosen here, so it has to be set
        /// before the engine writes any text. The using declaration restores it only after the
        /// finally block has closed the workbook.
        /// </summary>
        public override void CreateAndStore(IExportRequest request, IExportPreferences preferences)
        {
            // 1.) We have to set the Culture since Syncfusion does not guarantee .Net culture parsing, but uses string building for some assignments e.g. in Text Property:
            using var culture = new ThreadCultureRestorer();
            // With no culture in the preferences, the caller's thread culture is used unchanged.
            if (preferences.NumbersFormatCulture != null)
            {
                // Reverted when the export returns or throws, so the calling thread keeps its
                // own culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = preferences.NumbersFormatCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = preferences.NumbersFormatCulture;
            }
            //Create an instance of ExcelEngine.
            ExcelEngine excelEngine = new ExcelEngine();

            //Excel application.
            IApplication application = excelEngine.Excel;
            application.UseSystemSeparators = false;
            //A new workbook is created.
            application.DefaultVersion = ExcelVersion.Xlsx;

            // This is decided before the workbook exists because it sets the sheet count: with two
            // sheets, the explanation sheet can use Worksheets[1].
            bool addExplanationSheet = ContainsWaterCalculation(request.Measurement.Header.ChannelCalculations);

            string deviceName = request.Measurement.Header.DeviceName;

            var dateTimeHelper = new DateTimeHelper(request.Measurement.Header.IanaTimeZoneName);

            IWorkbook workbook = application.Workbooks.Create(addExplanationSheet ? 2 : 1);
            if (addExplanationSheet)
            {
                // The Excel file contains data with generated calculated channel(s).
                // -> the excel should contain a sheet that points out the used euqations and parameters
                AddWaterCalculationExplanationSheet(workbook, request.Measurement.Header, deviceName);
            }

            // Assign properties to Workbook
            workbook.BuiltInDocumentProperties.Author = "Example Sensors";
            workbook.BuiltInDocumentProperties.Company = "Example Sensors Pressure Measurement Ltd";
            workbook.BuiltInDocumentProperties.ApplicationName = "KOLIBRI";
            //The first worksheet object in the worksheets collection is accessed.
            IWorksheet worksheet = workbook.Worksheets[0];
            worksheet.Name = "Data";
            // A1 and C1 are written again further down, and those later writes win. The finished
            // sheet shows "File created from … at " in A1, local time in B1 and UTC time in C1.
            worksheet["A1"].Text = "Exported at (UTC):";
            worksheet["C1"].DateTime = DateTime.UtcNow;

            worksheet["C1"].Text = "from " + request.Measurement.Header.CreationOrigin;

            worksheet["A3"].Text = "Time Range Start: ";
            // Rows 3 and 4 show each bound twice: local time in column B and the raw UTC value in
            // column C, which matches the formats applied to those columns below.
            worksheet["B3"].DateTime = dateTimeHelper.LocalizeDateTime(request.Measurement.Header.FirstMeasurementUTC);
            worksheet["C3"].DateTime = request.Measurement.Header.FirstMeasurementUTC;

            worksheet["A4"].Text = "Time Range End: ";
            worksheet["B4"].DateTime = dateTimeHelper.LocalizeDateTime(request.Measurement.Header.LastMeasurementUTC);
            worksheet["C4"].DateTime = request.Measurement.Header.LastMeasurementUTC;

            //Accessing the Range.Text property and assigning the text to display
            worksheet.Range["A1"].Text = "File created from " + request.Measurement.Header.CreationOrigin +
                                         " at ";
            worksheet.Range["B1"].DateTime = dateTimeHelper.LocalizeDateTime(DateTime.UtcNow);
            worksheet.Range["C1"].DateTime = DateTime.UtcNow;

            worksheet["A6"].Text = "Device name:";
            worksheet["A7"].Text = "Serial number:";
            worksheet["A8"].Text = "Device type:";
            worksheet["A9"].Text = "Record name:";

            var rangeDeviceName = worksheet["D6"];
            rangeDeviceName.Text = request.Measurement.Header?.DeviceName;
            rangeDeviceName.CellStyle.Font.Bold = true;
            worksheet["D7"].Text = request.Measurement.Header?.SerialNumber;
            var rangeType = worksheet["D8"];
            var deviceType = request.Measurement.Header?.DeviceType;
            // The LoRa check comes first. A device that is not LoRa and has an empty type leaves
            // D8 blank.
            if (IsUnknownLoRaDevice(request.Measurement.Header))
            {
                rangeType.Text = "Example Sensors LoRaWAN Device";
            }
            else if (!string.IsNullOrEmpty(deviceType))
            {
                rangeType.Text = $"{DeviceInfo.GetInfo(deviceType).Name} ({deviceType})";
            }

            worksheet["D9"].Text = request.Measurement.Header?.CustomAttributes?.RecordName;

            var calculationChannelCount = 0;
            if (request.Measurement.Header.ChannelCalculations != null)
            {
                calculationChannelCount = request.Measurement.Header.ChannelCalculations.Count;
            }

            // The calculations counted here come from the measurement header, while the header
            // notes below loop over request.ChannelCalculations.
            var channelCount = request.Channels.Count() + calculationChannelCount;
            // Each info row 6 to 9 is merged across the channel columns. With three channels,
            // GetCellRange(3, 5, i, i) gives "D6:F6" and so on; with one channel no merge is
            // needed.
            if (channelCount > 1)
            {
                for (int i = 6; i <= 9; i++)
                {
                    // merge Device name if more than one channel since it will be set in the middle of the cells
                    var mergeRange = GetCellRange(3, 3 + channelCount - 1, i, i);
                    MergeCells(worksheet, mergeRange);
                }
            }

            //box around info table
            var range = GetCellRange(3, 3 + channelCount - 1, 6, 9);
            worksheet[range].BorderAround();

            //info table left align
            worksheet[range].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

            // add comment to channels with an calculation
            if (addExplanationSheet)
            {
                // Calculated-channel columns follow the measured ones, and the note is attached to
                // the header in row 10. Example: with 2 measured channels, the first calculation
                // gets index 5, which is "F10".
                for (int i = 0; i < request.ChannelCalculations.Count(); i++)
                {
                    var cellReference =
                        GetColumnName(3 + i + request.Channels.Count()) + 10;
                    ExportHelper
                        .CreateComment(worksheet, cellReference,
                            "Used Calculation Formula can be found on the second Sheet.");
                }
            }

            // Both styles are added to the workbook's named style collection once per export and
            // then shared by the header row and the data block.
            var headerRowColorStyle = CreateHeaderRowColorStyle(workbook);
            var dataRowColorStyle = CreateDataRowColorStyle(workbook);

            //A1 is the ID header cell which is provided in the CreateDataTable of the ExcelExportHelper
            worksheet["A10"].Text = "1";

            //Set Color of Headerrow
            worksheet.Rows[9].CellStyle = headerRowColorStyle;

            // Unlike the CSV exports, metadata is left out here, because this sheet writes its own
            // info block above the table.
            var dataTable = ExportHelper.CreateDataTable(request, preferences, false);

            //import value array staring at row 10
            worksheet.ImportArray(dataTable, 10, 1);

            // The array's first row lands in row 10 as the header, so the data ends at row 9 +
            // rows.
            var rows = dataTable.GetLength(0);
            var column = dataTable.GetLength(1);

            // Styles from row 11 down. Example: 4 columns and 100 array rows give "A11:D109".
            string cellRange = $"A{11}:{GetColumnName(column - 1)}{9 + rows}";
            worksheet[cellRange].CellStyle = dataRowColorStyle;

            // Zero-based columns: index 0 is A, and B and C receive the local and UTC date-time
            // formats used by the time range cells.
            worksheet.Columns[0].ColumnWidth = 29;
            worksheet.Columns[1].NumberFormat = GeneralDatetimeFormat;
            worksheet.Columns[1].ColumnWidth = 23;
            worksheet.Columns[2].NumberFormat = UtcDatetimeFormat;
            worksheet.Columns[2].ColumnWidth = 23;

            //Column headers horizontal align
            worksheet.Rows[9].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            //First column horizontal align left
            worksheet.Columns[0].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;


            try
            {
                using (FileStream fileStream =
                    new FileStream(request.ExportFileInfo.FullFilePath, FileMode.Create, FileAccess.Write))
                {
                    // The file format follows DefaultVersion, which is set to Xlsx above.
                    workbook.SaveAs(fileStream);
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // Unlike the CSV engines, the messages here include the target path.
                throw new ExportFailedException("Export directory not found in " + request.ExportFileInfo.FullFilePath + ": ",
                    ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ExportFailedException(
                    "Permission denied for export directory in " + request.ExportFileInfo.FullFilePath + ":",
                    ex);
            }
            catch (Exception ex)
            {
                throw new ExportFailedException("Export Failed", ex);
            }
            finally
            {
                // This runs whether saving worked or not, and before the using declaration
                // restores the culture.
                workbook.Close();
                excelEngine.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when the header is present, its device type resolves to
        /// DeviceType.Unknown and UniqueSerialNumber starts with "EUI". In that case
        /// UniqueSerialNumber must not be null, or StartsWith throws.
        /// </summary>
        private bool IsUnknownLoRaDevice(MeasurementFileFormatHeader header)
        {
            var deviceInfo = DeviceInfo.GetInfo(header?.DeviceType);
            if (header != null && deviceInfo.DeviceType == DeviceType.Unknown &&
                header.UniqueSerialNumber.StartsWith("EUI"))
            {
                return true;
            }

            return false;
        }

        private static void MergeCells(IWorksheet worksheet, string cellRange)
        {
            worksheet[cellRange].Merge();
        }

        /// <summary>
        /// Light fill with only right and top thin borders. Stacked cells share edges, so this
        /// draws a grid without doubled lines.
        /// </summary>
        private IStyle CreateDataRowColorStyle(IWorkbook workbook)
        {
            //Add style to the workbook
            IStyle style1 = workbook.Styles.Add("DataRowStyle");
            style1.BeginUpdate();

            style1.Color = Color.WhiteSmoke;
            style1.Font.Bold = false;

            style1.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.None;
            style1.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            style1.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
            style1.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.None;

            style1.EndUpdate();

            return style1;
        }

        /// <summary>
        /// Bold header fill with thin borders on all four edges. It is registered under the name
        /// "HeaderStyle".
        /// </summary>
        private static IStyle CreateHeaderRowColorStyle(IWorkbook workbook)
        {
            //Add style to the workbook
            IStyle style1 = workbook.Styles.Add("HeaderStyle");
            style1.BeginUpdate();

            style1.Color = Color.FromArgb(3, 187, 211);
            style1.Font.Bold = true;

            style1.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
            style1.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            style1.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
            style1.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;

            style1.EndUpdate();

            return style1;
        }

        #region HELPER

        /// <summary>
        /// Maps a zero-based column index to Excel letters: 0 gives "A", 25 gives "Z", 26 gives
        /// "AA", 52 gives "BA" and 701 gives "ZZ". Above 701 the first-letter index passes the
        /// alphabet and throws IndexOutOfRangeException.
        /// </summary>
        private static string GetColumnName(int index)
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string value = "";

            if (index >= letters.Length)
                value += letters[index / letters.Length - 1];

            value += letters[index % letters.Length];

            return value;
        }

        /// <summary>
        /// Column is zero-based and row is the one-based sheet row, so (3, 6) gives "D6".
        /// </summary>
        private static string GetCellName(int column, int row)
        {
            return $"{GetColumnName(column)}{row}";
        }

        private static string GetCellRange(int columnFrom, int columnTo, int rowFrom, int rowTo)
        {
            return $"{GetColumnName(columnFrom)}{rowFrom}:{GetColumnName(columnTo)}{rowTo}";
        }

        private static string GetCellRange(string cellFrom, string cellTo)
        {
            return $"{cellFrom}:{cellTo}";
        }

        /// <summary>
        /// Adds a sheet that explains / prints the parameters and equation used for the calculations
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="header"></param>
        /// <param name="deviceName"></param>
        private void AddWaterCalculationExplanationSheet(IWorkbook workbook,
            MeasurementFileFormatHeader header, string deviceName)
        {
            var calculationSettings = header.ChannelCalculations;
            IWorksheet worksheet = workbook.Worksheets[1];
            worksheet.Name = "Calculation Settings";
            worksheet["A1"].Text = "Used Calculation Settings";

            worksheet["A3"].Text = "Device";
            worksheet["A4"].Text = deviceName;
            // Blocks start at row 5. For HeightOfWater, rows 5 to 9 hold the description,
            // Pressure1, Pressure2, Density and Offset, row 10 stays empty and the next block
            // starts at 11. HeightOfWaterAboveSea adds A and B rows, so its next block starts at
            // 13.
            var index = 5;
            foreach (var calculationSetting in calculationSettings)
            {
                // Only these three types get a block. Salinity, Temperature and Latitude also
                // trigger the sheet but add nothing below the device rows.
                if (calculationSetting.CalculationTypeId == (int)CalculationType.DepthToWater ||
                    calculationSetting.CalculationTypeId == (int)CalculationType.HeightOfWater ||
                    calculationSetting.CalculationTypeId == (int)CalculationType.HeightOfWaterAboveSea)
                {
                    IRange equationDescriptionCell = worksheet["A" + index];
                    equationDescriptionCell.Text = calculationSetting.ChannelInfo.Name + " - using ";
                    switch ((CalculationType)calculationSetting.CalculationTypeId)
                    {
                        case CalculationType.HeightOfWater:
                            equationDescriptionCell.Text += "mH20 E [\"Water Level\"] = (Pressure1 - Pressure2) / (Density * Gravitation) + Offset";
                            break;
                        case CalculationType.DepthToWater:
                            equationDescriptionCell.Text += "mH20 F [\"Water Depth\"] = B - (Pressure1 - Pressure2) / (Density * Gravitation) + Offset";
                            break;
                        case CalculationType.HeightOfWaterAboveSea:
                            equationDescriptionCell.Text += "mH20 G [\"Height of water above sea level\"] = A - B + (Pressure1 - Pressure2) / (Density * Gravitation) + Offset";
                            break;
                    }

                    index++;
                    worksheet["B" + index].Text = "Pressure1";
                    IRange cell = worksheet["C" + index];
                    var channelId =
                        ChannelInfo.GetMeasurementDefinitionName(
                            calculationSetting.CalculationParameters[CalculationParameter.Pressure1Channel]);
                    cell.Text = channelId;
                    worksheet["D" + index].Text = "[Pa] (100000 Pa = 1 Bar)";
                    index++;
                    worksheet["B" + index].Text = "Pressure2";
                    cell = worksheet["C" + index];
                    // The dash stays unless Pressure2Enabled parses as true. Text that is
                    // unparsable or "false" keeps it.
                    cell.Text = "-";

                    if (bool.TryParse(calculationSetting.CalculationParameters[CalculationParameter.Pressure2Enabled],
                        out bool pressure2Enabled))
                    {
                        if (pressure2Enabled)
                        {
                            channelId =
                                ChannelInfo.GetMeasurementDefinitionName(
                                    calculationSetting.CalculationParameters[CalculationParameter.Pressure2Channel]);
                            cell.Text = channelId;
                        }
                    }

                    worksheet["D" + index].Text = "[Pa] (100000 Pa = 1 Bar)";
                    index++;
                    worksheet["B" + index].Text = "Density";
                    worksheet["C" + index].Text = calculationSetting.CalculationParameters[CalculationParameter.Density];
                    worksheet["D" + index].Text = "[Kg/m^3]";
                    index++;
                    worksheet["B" + index].Text = "Offset";
                    worksheet["C" + index].Text = calculationSetting.CalculationParameters[CalculationParameter.Offset];
                    worksheet["D" + index].Text = "[m]";
                    index++;
                    // A appears only for height above sea, and B for depth and height above sea,
                    // matching the variables in the equation text written above.
                    if (calculationSetting.CalculationTypeId == (int)CalculationType.HeightOfWaterAboveSea)
                    {
                        worksheet["B" + index].Text = "A";
                        worksheet["C" + index].Text =
                            calculationSetting.CalculationParameters[CalculationParameter.AbsoluteHeight];
                        worksheet["D" + index].Text = "[m]";
                        index++;
                    }

                    if (calculationSetting.CalculationTypeId == (int)CalculationType.DepthToWater ||
                        calculationSetting.CalculationTypeId == (int)CalculationType.HeightOfWaterAboveSea)
                    {
                        worksheet["B" + index].Text = "B";
                        worksheet["C" + index].Text =
                            calculationSetting.CalculationParameters[CalculationParameter.MeasurementHeight];
                        worksheet["D" + index].Text = "[m]";
                        index++;
                    }

                    // This skip leaves one empty row between calculation blocks.
                    index++;
                }
            }
        }

        /// <summary>
        /// A null or empty list gives false, so no explanation sheet is created.
        /// </summary>
        private static bool ContainsWaterCalculation(
            System.Collections.Generic.List<MeasurementFileFormatChannelCalculation> settings)
        {
            if (settings == null)
                return false;
            return settings.Any(IsWaterCalculation);
        }

        /// <summary>
        /// Six calculation types count here, which is more than the three that the explanation
        /// sheet actually describes.
        /// </summary>
        private static bool IsWaterCalculation(MeasurementFileFormatChannelCalculation setting)
        {
            switch ((CalculationType)setting.CalculationTypeId)
            {
                case CalculationType.HeightOfWater:
                case CalculationType.DepthToWater:
                case CalculationType.HeightOfWaterAboveSea:
                case CalculationType.Salinity:
                case CalculationType.Temperature:
                case CalculationType.Latitude:
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
