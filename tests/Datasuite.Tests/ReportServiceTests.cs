/*
 * Builds a Word report from a one-pixel chart image and the details of two devices. It then opens
 * the .docx with the Open XML SDK to check the title in the header, a single device table, a line
 * for the extra field and one embedded image. All files sit in a GUID-named temp folder that the
 * test deletes at the end.
 */
using System;
using System.IO;
using System.Linq;
using Datasuite.ObservableDictionary;
using Datasuite.Report;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace Datasuite.Tests
{
    [Collection("Settings")]
    public class ReportServiceTests
    {
        // A 1 x 1 pixel PNG, standing for the chart image.
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        [Fact]
        public void ChartReportIsAWordDocumentWithHeaderDeviceTableAndChart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "DatasuiteReport" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var image = Path.Combine(folder, "chart.png");
            File.WriteAllBytes(image, Convert.FromBase64String(Png));
            // Title, chart image path, output path and a dictionary of extra fields; each entry
            // shows up in the body as "key: value".
            var parameters = new ReportParameters("Weir report", image, Path.Combine(folder, "report.docx"),
                new ObservableDictionary<string, string> { ["Operator"] = "Ann" })
            {
                // Start and end times plus four arrays that hold one entry per device, matched
                // index by index.
                StartTime = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc),
                EndTime = new DateTime(2024, 5, 2, 0, 0, 0, DateTimeKind.Utc),
                RecordNames = new[] { "Spring", "Weir" },
                DeviceNames = new[] { "Well 1", "Well 2" },
                DeviceTypes = new[] { "LeoRecord", "DCX22" },
                SerialNumbers = new[] { "101", "102" }
            };

            // Report returns the path of the written document, which is opened read-only below.
            var path = new ReportService().Report(parameters);

            using (var document = WordprocessingDocument.Open(path, false))
            {
                var main = document.MainDocumentPart;
                Assert.Contains("Weir report", main.HeaderParts.Single().Header.InnerText);
                // Single fails if the body holds more than one table or none.
                var table = main.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Single();
                // Two devices give three rows, so the table has one row besides the device rows.
                Assert.Equal(3, table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().Count());
                Assert.Contains("Well 2", table.InnerText);
                Assert.Contains("Operator: Ann", main.Document.Body.InnerText);
                // The chart PNG must be the only image part in the main document.
                Assert.Single(main.ImageParts);
            }
            // Skipped when an assert fails, which leaves the folder behind.
            Directory.Delete(folder, true);
        }
    }
}
