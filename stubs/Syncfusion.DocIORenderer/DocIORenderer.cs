// Stand-in for Syncfusion DocIORenderer and the PDF document it returns (paid packages no registry
// serves). No served package lays out a Word document: this writes a plain PDF that holds the
// document's paragraphs and its tables' text, row by row in columns, with PdfPig.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;
using Syncfusion.DocIO.DLS;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Syncfusion.DocIORenderer
{
    public class DocIORenderer : IDisposable
    {
        private const double Margin = 50;
        private const double TextSize = 11;
        private const double CellSize = 9;
        private const double CellGap = 8;

        private PdfDocumentBuilder _builder;
        private PdfDocumentBuilder.AddedFont _regular;
        private PdfDocumentBuilder.AddedFont _bold;
        private PdfPageBuilder _page;
        private double _y;

        public Pdf.PdfDocument ConvertToPDF(WordDocument document)
        {
            using (_builder = new PdfDocumentBuilder())
            {
                _regular = _builder.AddStandard14Font(Standard14Font.Helvetica);
                _bold = _builder.AddStandard14Font(Standard14Font.HelveticaBold);
                NewPage();
                foreach (var element in document.Body.ChildElements)
                {
                    if (element is Paragraph paragraph)
                    {
                        var bold = paragraph.Descendants<Bold>().Any();
                        WriteLines(Wrap(Clean(WordDocument.TextOf(paragraph)), Width, TextSize, bold), Margin, TextSize, bold);
                    }
                    else if (element is Table table)
                    {
                        WriteTable(table);
                    }
                }
                return new Pdf.PdfDocument(_builder.Build());
            }
        }

        public void Dispose()
        {
        }

        private double Width => _page.PageSize.Width - 2 * Margin;

        private void NewPage()
        {
            _page = _builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            _y = _page.PageSize.Height - Margin;
        }

        private void WriteTable(Table table)
        {
            var rows = table.Elements<TableRow>()
                .Select(r => r.Elements<TableCell>().Select(c => Clean(string.Join(" ", c.Elements<Paragraph>().Select(WordDocument.TextOf)))).ToList())
                .ToList();
            var columns = rows.Max(r => (int?)r.Count) ?? 0;
            // Each column is as wide as its widest text, all shrunk alike when the page is too narrow.
            var widths = Enumerable.Range(0, columns)
                .Select(c => rows.Max(r => c < r.Count ? Measure(r[c], CellSize, false) : 0) + CellGap)
                .ToArray();
            var scale = Math.Min(1, Width / Math.Max(1, widths.Sum()));
            foreach (var row in rows)
            {
                var cells = row.Select((text, c) => Wrap(text, widths[c] * scale - CellGap, CellSize, false)).ToList();
                var height = cells.Max(lines => lines.Count) * CellSize * 1.4;
                if (_y - height < Margin)
                {
                    NewPage();
                }
                var top = _y;
                var x = Margin;
                for (var c = 0; c < cells.Count; c++)
                {
                    _y = top;
                    WriteLines(cells[c], x, CellSize, false);
                    x += widths[c] * scale;
                }
                _y = top - height;
            }
            _y -= TextSize;
        }

        private void WriteLines(IEnumerable<string> lines, double x, double size, bool bold)
        {
            foreach (var line in lines)
            {
                if (_y - size < Margin)
                {
                    NewPage();
                }
                _y -= size;
                _page.AddText(line, size, new PdfPoint(x, _y), bold ? _bold : _regular);
                _y -= size * 0.4;
            }
        }

        /// <summary>Breaks the text at spaces into lines that fit the width; an empty text is one empty line.</summary>
        private List<string> Wrap(string text, double width, double size, bool bold)
        {
            var lines = new List<string>();
            var line = string.Empty;
            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && Measure(candidate, size, bold) > width)
                {
                    lines.Add(line);
                    candidate = word;
                }
                line = candidate;
            }
            lines.Add(line);
            return lines;
        }

        private double Measure(string text, double size, bool bold)
        {
            var letters = _page.MeasureText(text, size, new PdfPoint(0, 0), bold ? _bold : _regular);
            return letters.Count == 0 ? 0 : letters.Max(l => l.EndBaseLine.X);
        }

        /// <summary>
        /// The standard PDF fonts are written here with ASCII only: other letters are folded to
        /// their ASCII form (ä to a, ³ to 3, ° to deg, µ to u), what has none becomes '?'.
        /// </summary>
        private static string Clean(string text)
        {
            var ascii = new StringBuilder();
            foreach (var c in text.Replace('\t', ' ').Replace("°", "deg").Replace('µ', 'u'))
            {
                var folded = c < 127 ? c.ToString() : new string(c.ToString().Normalize(NormalizationForm.FormKD).Where(d => d >= ' ' && d < 127).ToArray());
                ascii.Append(c < ' ' || folded.Length == 0 ? "?" : folded);
            }
            return ascii.ToString();
        }
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument : IDisposable
    {
        private readonly byte[] _content;

        internal PdfDocument(byte[] content)
        {
            _content = content;
        }

        public void Save(Stream stream) => stream.Write(_content, 0, _content.Length);

        /// <summary>The content is a finished byte array: nothing is held open.</summary>
        public void Dispose()
        {
        }
    }
}
