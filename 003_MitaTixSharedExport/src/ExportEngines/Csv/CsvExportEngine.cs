/*
 * Exports the shared data table, metadata included, as semicolon-separated text without changing
 * it. The table goes into the first sheet at A1, the second and third columns get date-time number
 * formats, and the sheet is written to the export path. Errors from opening or writing the file
 * are rethrown as ExportFailedException, and the workbook and engine are closed in every case.
 */
using System;
using System.IO;
using MitaTix.Shared.Export.Exceptions;
using Syncfusion.XlsIO;

namespace MitaTix.Shared.Export.ExportEngines.Csv
{
    internal class CsvExportEngine : ExportEngineBase
    {
        /// <summary>
        /// These are Excel-style number format patterns. The UTC variant puts a T between date and
        /// time and ends with Z.
        /// </summary>
        private const string GeneralDatetimeFormat = "yyyy-MM-dd HH:mm:ss.000";
        private const string UtcDatetimeFormat = "yyyy-MM-ddTHH:mm:ss.000Z";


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

            // ImportArray positions are one-based, so row 1, column 1 is cell A1.
            worksheet.ImportArray(dataTable, 1, 1);

            //Applying fomat
            worksheet.Columns[1].NumberFormat = GeneralDatetimeFormat;
            // Columns is zero-based, so indexes 1 and 2 are columns B and C.
            worksheet.Columns[2].NumberFormat = UtcDatetimeFormat;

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
