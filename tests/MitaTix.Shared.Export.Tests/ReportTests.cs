/*
 * Runs ExportService.Report end to end with a Word template on a six-row record that carries one
 * Poleni calculation. It then opens the result with the Open XML SDK or with PdfPig and checks the
 * filled text and the event table. Each test instance gets its own temp folder, which Dispose
 * deletes recursively after the test. The last two tests check Report's refusals and the record
 * merger's sort, header and device check.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;
using MitaTix.Shared.Export.Exceptions;
using MitaTix.Shared.Export.MergeRecords;
using MitaTix.Shared.Export.ReportEngines;
using Xunit;

namespace MitaTix.Shared.Export.Tests
{
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// The folder name contains a new Guid, and xUnit builds a new class instance per test, so
        /// tests never share output files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ExportService _service = new ExportService();
        /// <summary>
        /// The template path is resolved next to the running test assembly, so the docx must sit in
        /// the output directory.
        /// </summary>
        private readonly ReportTemplateInfo _template = new ReportTemplateInfo(ReportType.OverflowSummary,
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OverflowSummaryReportTemplate.docx"));

        public ReportTests()
        {
            // The thread culture is set to invariant so that any culture-dependent formatting
            // matches the dotted strings the assertions expect, such as "1.5 m".
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The weir overflows once for a single sample, then for 26 hours; the rows in between
        /// stay below the wall.
        /// </summary>
        private ExportRequest Request(Filetype fileType)
        {
            // With the wall at 0.1, the rows at hours 1, 3 and 29 are over it. Hour 1 alone is a
            // one-sample event lasting 00:00:00. Hours 3 to 29 form one event of 26 h, ended by
            // the 0.05 row at hour 30.
            var hours = new[] { 0, 1, 2, 3, 29, 30 };
            var record = Records.Record(new[] { 0.05, 0.15, 0.05, 0.15, 0.2, 0.05 }, hours.Select(h => TimeSpan.FromHours(h)).ToArray());
            record.Header.ChannelCalculations.Add(Records.Poleni());
            return new ExportRequest(new ExportFileInfo(_folder, "report", fileType), record);
        }

        [Fact]
        public void Docx_FillsEveryTagAndListsTheOverflowEvents()
        {
            var path = _service.Report(Request(Filetype.Docx), _template, new ExportPreferences());

            using (var document = WordprocessingDocument.Open(path, false))
            {
                var body = document.MainDocumentPart.Document.Body;
                Assert.DoesNotContain("[[", body.InnerText);
                Assert.Contains("LEO-5", body.InnerText);
                Assert.Contains("LEO 5", body.InnerText);
                Assert.Contains("Poleni", body.InnerText);
                Assert.Contains("1.5 m", body.InnerText);
                // The event table is the one whose text begins "# Nr.". Its first row is the
                // heading, so three rows mean exactly two events.
                var rows = body.Descendants<Table>().Single(t => t.InnerText.StartsWith("# Nr.")).Elements<TableRow>()
                    .Select(r => r.Elements<TableCell>().Select(c => c.InnerText).ToArray()).ToArray();
                Assert.Equal(3, rows.Length);
                Assert.Equal(new[] { "1", "2024-03-05 16:05:09", "2024-03-05 16:05:09", "00:00:00" }, rows[1].Take(4));
                Assert.Equal(new[] { "2", "2024-03-05 18:05:09", "2024-03-06 20:05:09", "26:00:00" }, rows[2].Take(4));
                // The single-sample event has a positive flow in column 4 but 0 in column 5. The
                // second event's column 5 value is the one the report prints as the total.
                Assert.True(double.Parse(rows[1][4], CultureInfo.InvariantCulture) > 0);
                Assert.Equal("0", rows[1][5]);
                Assert.Contains("Total = " + rows[2][5] + " m³", body.InnerText);
            }
        }

        [Fact]
        public void Pdf_HoldsTheFilledTextAndTheEventTable()
        {
            var path = _service.Report(Request(Filetype.Pdf), _template, new ExportPreferences());

            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path))
            {
                // Words from all pages are joined with spaces, so multi-word values such as "Well
                // 7" can still be found.
                var text = string.Join(" ", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
                Assert.Contains("LEO-5", text);
                Assert.Contains("Well 7", text);
                Assert.Contains("26:00:00", text);
                Assert.Contains("Total", text);
                Assert.DoesNotContain("[[", text);
            }
        }

        [Fact]
        public void Report_NeedsExactlyOneOverflowCalculationAndAWordOrPdfType()
        {
            var request = Request(Filetype.Docx);
            // Swapping in a water-level calculation leaves no overflow calculation, which makes
            // Report throw ArgumentException. A Csv file type fails with ExportFailedException
            // instead.
            request.ChannelCalculations = new[] { Records.WaterLevel() };
            Assert.Throws<ArgumentException>(() => _service.Report(request, _template, new ExportPreferences()));

            Assert.Throws<ExportFailedException>(() => _service.Report(Request(Filetype.Csv), _template, new ExportPreferences()));
        }

        [Fact]
        public void Merge_SortsBothBodiesUnderTheFirstHeaderAndRefusesOtherDevices()
        {
            // The first record has rows at 0 and 2 min holding 1.0 and 2.0. The second has a row
            // at 1 min holding 3.0. Sorting by time gives 1.0, 3.0, 2.0.
            var first = Records.Record(new[] { 1.0, 2.0 }, new[] { TimeSpan.Zero, TimeSpan.FromMinutes(2) });
            var second = Records.Record(new[] { 3.0 }, new[] { TimeSpan.FromMinutes(1) });
            var merger = new MeasurementFileFormatsMergerService();

            var merged = merger.AppendMeasurementFileFormats(first, second);

            Assert.Equal(new double?[] { 1.0, 3.0, 2.0 }, merged.Body.Select(m => m.Values[0]));
            Assert.Equal(Records.Start, merged.Header.FirstMeasurementUTC);
            Assert.Equal(Records.Start.AddMinutes(2), merged.Header.LastMeasurementUTC);
            Assert.False(string.IsNullOrEmpty(merged.Header.RecordId));
            Assert.NotSame(first.Header, merged.Header);
            // A record with another unique serial number counts as another device and is refused.
            Assert.Throws<ArgumentException>(() => merger.AppendMeasurementFileFormats(first, Records.Record(new[] { 1.0 }, null, "30.1-9999")));
        }
    }
}
