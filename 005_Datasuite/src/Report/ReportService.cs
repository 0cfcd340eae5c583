/*
 * Builds a landscape Word report at the given path with DocX and returns that path once saved. The
 * page header is a borderless one-row table of title, today's date and an optional logo; the body
 * holds localized start and end times, a device table and a chart image. Device columns are read
 * by index over DeviceNames, so RecordNames, DeviceTypes and SerialNumbers need at least as many
 * entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xceed.Document.NET;
using Xceed.Words.NET;
using Datasuite.Properties;
using MitaTix.Shared.Entities.Localization;

namespace Datasuite.Report
{
    public class ReportService : IReportService
    {
        public string Report(ReportParameters parameters)
        {
            using (var document = DocX.Create(parameters.ReportFilePath, DocumentTypes.Document))
            {
                document.PageLayout.Orientation = Orientation.Landscape;

                //Add Header
                document.AddHeaders();
                Header docHeader = document.Headers.Odd;
                if(docHeader.Paragraphs.Count > 0)
                {
                    // Drop the header's first existing paragraph so the table starts the header.
                    docHeader.RemoveParagraphAt(0);
                }

                Table docHeadTable = docHeader.InsertTable(1, 3);
                docHeadTable.Design = TableDesign.None;
                docHeadTable.AutoFit = AutoFit.Window;

                //Add logo to header
                Paragraph header = docHeader.Tables[0].Rows[0].Cells[2].Paragraphs[0];
                if (File.Exists(Globals.LogoPath))
                {
                    Image image = document.AddImage(Globals.LogoPath);
                    // The logo is scaled to 60 high by 90 wide; with no file at LogoPath the right
                    // cell stays empty.
                    Picture picture = image.CreatePicture(60, 90);
                    header.AppendPicture(picture);
                    header.Alignment = Alignment.right;
                }

                //Create Title
                Paragraph title = docHeader.Tables[0].Rows[0].Cells[0].Paragraphs[0];
                title.Append(parameters.Title ?? "").Font("Arial").FontSize(12).Bold(true);
                title.Alignment = Alignment.left;

                //Create Date
                Paragraph detHeadDate = docHeader.Tables[0].Rows[0].Cells[1].Paragraphs[0];
                // Date of generation, for example 05.03.2024, not the report period.
                detHeadDate.Append(string.Format("{0:dd.MM.yyyy}", DateTime.Now)).Font("Arial").FontSize(12).Bold(true);
                detHeadDate.Alignment = Alignment.left;

                //Add Time and Date Block
                Paragraph docTimeBlock = document.InsertParagraph();
                // Start and end times are converted with the time zone named in settings before
                // being printed.
                var dateTimeHelper = new DateTimeHelper(Properties.Settings.Default.IanaTimeZoneName);
                docTimeBlock.Append(Resources.Report_Start + ": ").Font("Arial").FontSize(11).Bold(true)
                    .Append(dateTimeHelper.LocalizeDateTime(parameters.StartTime).ToString()).Font("Arial").FontSize(11).SpacingAfter(10).Append("\t");
                docTimeBlock.Append(Resources.Report_End + ": ").Font("Arial").FontSize(11).Bold(true)
                    .Append(dateTimeHelper.LocalizeDateTime(parameters.EndTime).ToString()).Font("Arial").FontSize(11).SpacingAfter(10).Append("\n");

                //Add Device Table
                Table detBlockDevices = docTimeBlock.InsertTableAfterSelf(parameters.DeviceNames.Length + 1, 4);
                detBlockDevices.Design = TableDesign.None;
                List<Cell> tableHeaderCells = detBlockDevices.Rows[0].Cells;
                tableHeaderCells[0].InsertParagraph().Append(Resources.Report_ReportName).Font("Arial").FontSize(11).Bold(true);
                tableHeaderCells[1].InsertParagraph().Append(Resources.Report_DeviceName).Font("Arial").FontSize(11).Bold(true);
                tableHeaderCells[2].InsertParagraph().Append(Resources.Report_DeviceType).Font("Arial").FontSize(11).Bold(true);
                tableHeaderCells[3].InsertParagraph().Append(Resources.Report_SerialNumber).Font("Arial").FontSize(11).Bold(true);

                //Add Device Rows
                for (int i = 0; i < parameters.DeviceNames.Length; i++)
                {
                    List<Cell> tableRow = detBlockDevices.Rows[i + 1].Cells;
                    // Insert the value, then remove the cell's original empty paragraph so the
                    // value is the only one left.
                    tableRow[0].InsertParagraph(parameters.RecordNames[i]);
                    tableRow[0].RemoveParagraphAt(0);
                    tableRow[1].InsertParagraph(parameters.DeviceNames[i]);
                    tableRow[1].RemoveParagraphAt(0);
                    tableRow[2].InsertParagraph(parameters.DeviceTypes[i]);
                    tableRow[2].RemoveParagraphAt(0);
                    tableRow[3].InsertParagraph(parameters.SerialNumbers[i]);
                    tableRow[3].RemoveParagraphAt(0);
                }

                //Add optional parameters
                foreach(var param in parameters.OptionalParameters)
                {
                    docTimeBlock.Append(param.Key + ": ").Font("Arial").FontSize(11).Bold(true)
                                    .Append(param.Value).Font("Arial").FontSize(11).SpacingAfter(10).Append("\t\t");
                }

                //Add image
                var img = document.AddImage(parameters.ImagePath);
                var pic = img.CreatePicture();
                // Fixed 750 by 400 size, whatever the source image's proportions.
                pic.Height = 400;
                pic.Width = 750;
                // A new paragraph at the end of the document places the chart below the device
                // table.
                docTimeBlock = document.InsertParagraph();
                docTimeBlock.AppendPicture(pic);

                //Save Document
                document.MarginBottom = 0;
                document.Save();
            }
            return parameters.ReportFilePath;
        }
    }
}
