/*
 * Writes a measurement export as semicolon-separated text in the AquaInfo layout. It builds the
 * shared data table and renames its first three header cells. Channel and calculation names go
 * into the header cells after them, and each data row's first three cells become the device name,
 * the local date and the local time. The table is imported at A1 of a one-sheet workbook and
 * saved, and the workbook and engine are released whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Force.DeepCloner;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Export.Exceptions;
using Syncfusion.XlsIO;

namespace MitaTix.Shared.Export.ExportEngines.AquaInfo
{
    class AquaInfoExportEngine : ExportEngineBase
    {
        public override void CreateAndStore(IExportRequest request, IExportPreferences preferences)
        {
            //Create an instance of ExcelEngine.
            ExcelEngine excelEngine = new ExcelEngine();

            //Excel application.
            IApplication application = excelEngine.Excel;

            //A new workbook is created.
            application.DefaultVersion = ExcelVersion.Excel2013;
            IWorkbook workbook = application.Workbooks.Create(1);


            IWorksheet worksheet = workbook.Worksheets[0];

            var dataTable = ExportHelper.CreateDataTable(request, preferences, includeMetaInfo: true);
            dataTable[0, 0] = "MEST_ID";
            dataTable[0, 1] = "date";
            dataTable[0, 2] = "time";

            // ToList makes a new list, so appending calculated channels below leaves
            // request.Channels unchanged.
            var channels = request.Channels.ShallowClone().ToList();
            if (request.ChannelCalculations != null)
            {
                channels.AddRange(request.ChannelCalculations.Select(x => x.ChannelInfo));
            }

            for (int h = 0; h < channels.Count; h++)
            {
                string headerText = channels[h].Name;
                // Channel h goes to column 3 + h. With two measured channels and one calculation,
                // names land in columns 3, 4 and 5, so the table must be at least six columns wide
                // or the index throws.
                dataTable[0, 3 + h] = headerText;
            }

            var dateTimeHelper = new DateTimeHelper(request.Measurement.Header.IanaTimeZoneName);
            for (int c = 1; c < dataTable.GetLength(0); c++)
            {
                dataTable[c, 0] = request.Measurement.Header.DeviceName;
                // Column 2 must hold a boxed DateTime in UTC or the cast throws. It is read first
                // and then overwritten with the local time text, so these lines must stay in this
                // order.
                var utc = (DateTime)dataTable[c, 2];
                var local = dateTimeHelper.LocalizeDateTime(utc);
                dataTable[c, 1] = local.ToString("dd.MM.yyyy");
                dataTable[c, 2] = local.ToString("HH:mm:ss");
            }

            worksheet.ImportArray(dataTable, 1, 1);

            // Only opening and writing the file are wrapped. Each error is rethrown as
            // ExportFailedException, with the specific catches placed ahead of the general one so
            // they are reached.
            try
            {
                //Saving workbook and disposing the Excel instance.
                using (FileStream fileStream =
                    new FileStream(request.ExportFileInfo.FullFilePath, FileMode.Create, FileAccess.Write))
                {
                    worksheet.SaveAs(fileStream, ";");
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new ExportFailedException("Export directory not found.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ExportFailedException("Permission denied for export directory", ex);
            }
            catch (Exception ex)
            {
                throw new ExportFailedException("Export Failed", ex);
            }
            finally
            {
                workbook.Close();
                excelEngine.Dispose();
            }
        }
    }
}
