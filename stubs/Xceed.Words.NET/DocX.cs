// Stand-in for Xceed.Words.NET (DocX) and Xceed.Document.NET: the members the chart report calls,
// handing on to DocumentFormat.OpenXml so that a real .docx is written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Xceed.Document.NET;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class DocX : Container, IDisposable
    {
        private readonly WordprocessingDocument _package;
        private string _headerId;

        private DocX(WordprocessingDocument package) : base(package.MainDocumentPart.Document.Body, package.MainDocumentPart)
        {
            _package = package;
        }

        /// <summary>
        /// The document type is ignored, so Template still writes a plain document package. The
        /// file is also created on disk at once and held open until Dispose. DocX keeps a new
        /// document in memory and writes it to the file name on Save.
        /// </summary>
        public static DocX Create(string filename, DocumentTypes documentType = DocumentTypes.Document)
        {
            var package = WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new W.Document(new W.Body());
            return new DocX(package);
        }

        public PageLayout PageLayout { get; } = new PageLayout();
        public Headers Headers { get; } = new Headers();

        /// <summary>Bottom page margin in points.</summary>
        public float MarginBottom { get; set; } = 72;

        /// <summary>
        /// Only the default (odd) header is made, so Headers has no Even or First header, unlike
        /// DocX, whose AddHeaders adds all three. Calling it again adds a further header part, and
        /// Save references only the last one.
        /// </summary>
        public void AddHeaders()
        {
            var headerPart = _package.MainDocumentPart.AddNewPart<HeaderPart>();
            headerPart.Header = new W.Header(new W.Paragraph());
            _headerId = _package.MainDocumentPart.GetIdOfPart(headerPart);
            Headers.Odd = new Header(headerPart.Header, headerPart);
        }

        public Image AddImage(string filename) => new Image(filename);

        public void Save()
        {
            // Word wants a paragraph after a table at the end of a header.
            if (Headers.Odd != null && Headers.Odd.Element.LastChild is W.Table)
            {
                Headers.Odd.Element.AppendChild(new W.Paragraph());
            }

            // Orientation and MarginBottom are read only here, when Save replaces any section
            // properties with new ones. The page is A4 (11906 x 16838 twips, swapped for
            // landscape), and the other margins are 1440 twips, one inch. A MarginBottom of 72
            // points gives 72 x 20 = 1440 twips. DocX applies these section settings to the
            // document when they are set.
            bool landscape = PageLayout.Orientation == Orientation.Landscape;
            var section = new W.SectionProperties();
            if (_headerId != null)
            {
                section.AppendChild(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = _headerId });
            }
            section.AppendChild(new W.PageSize
            {
                Width = landscape ? 16838U : 11906U,
                Height = landscape ? 11906U : 16838U,
                Orient = landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait
            });
            section.AppendChild(new W.PageMargin
            {
                Top = 1440, Bottom = (int)(MarginBottom * 20), Left = 1440U, Right = 1440U, Header = 720U, Footer = 720U, Gutter = 0U
            });
            Element.Elements<W.SectionProperties>().ToList().ForEach(s => s.Remove());
            Element.AppendChild(section);
            _package.Save();
        }

        public void Dispose() => _package.Dispose();
    }
}

namespace Xceed.Document.NET
{
    public enum DocumentTypes { Document, Template }

    public enum Orientation { Portrait, Landscape }

    public enum TableDesign { None, TableGrid }

    public enum AutoFit { Contents, Window, ColumnWidth, Fixed }

    public enum Alignment { left, center, right, both }

    public class PageLayout
    {
        public Orientation Orientation { get; set; }
    }

    public class Headers
    {
        public Header Odd { get; internal set; }
    }

    /// <summary>A part of the document that holds paragraphs and tables.</summary>
    public abstract class Container
    {
        internal Container(OpenXmlElement element, OpenXmlPart part)
        {
            Element = element;
            Part = part;
        }

        internal OpenXmlElement Element { get; }
        internal OpenXmlPart Part { get; }

        /// <summary>
        /// Only paragraphs that are direct children of this container are listed, so paragraphs
        /// inside its tables are left out. DocX also lists paragraphs inside tables. Each call
        /// builds new wrappers around the same elements.
        /// </summary>
        public List<Paragraph> Paragraphs => Element.Elements<W.Paragraph>().Select(p => new Paragraph(p, Part)).ToList();
        public List<Table> Tables => Element.Elements<W.Table>().Select(t => new Table(t, Part)).ToList();

        public void RemoveParagraphAt(int index) => Element.Elements<W.Paragraph>().ElementAt(index).Remove();

        public Paragraph InsertParagraph() => InsertParagraph(string.Empty);

        public Paragraph InsertParagraph(string text)
        {
            var paragraph = new Paragraph(Element.AppendChild(new W.Paragraph()), Part);
            return text.Length > 0 ? paragraph.Append(text) : paragraph;
        }

        public Table InsertTable(int rowCount, int columnCount) => new Table(Element.AppendChild(Table.Build(rowCount, columnCount)), Part);
    }

    public class Header : Container
    {
        internal Header(W.Header element, OpenXmlPart part) : base(element, part)
        {
        }
    }

    public class Cell : Container
    {
        internal Cell(W.TableCell element, OpenXmlPart part) : base(element, part)
        {
        }
    }

    public class Row
    {
        internal Row(W.TableRow element, OpenXmlPart part)
        {
            Cells = element.Elements<W.TableCell>().Select(c => new Cell(c, part)).ToList();
        }

        public List<Cell> Cells { get; }
    }

    public class Table
    {
        private readonly W.Table _table;

        internal Table(W.Table table, OpenXmlPart part)
        {
            _table = table;
            Rows = table.Elements<W.TableRow>().Select(r => new Row(r, part)).ToList();
        }

        public List<Row> Rows { get; }

        public TableDesign Design
        {
            set
            {
                var borderValue = value == TableDesign.None ? W.BorderValues.None : W.BorderValues.Single;
                _table.GetFirstChild<W.TableProperties>().TableBorders = new W.TableBorders(
                    new W.TopBorder { Val = borderValue }, new W.LeftBorder { Val = borderValue },
                    new W.BottomBorder { Val = borderValue }, new W.RightBorder { Val = borderValue },
                    new W.InsideHorizontalBorder { Val = borderValue }, new W.InsideVerticalBorder { Val = borderValue });
            }
        }

        public AutoFit AutoFit
        {
            set
            {
                // Only Window gives a width of its own: 5000 fiftieths of a percent, that is, the
                // full page width. Contents, ColumnWidth and Fixed all give the same automatic
                // width with no layout change, whereas DocX treats them differently.
                _table.GetFirstChild<W.TableProperties>().TableWidth = value == AutoFit.Window
                    ? new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" }
                    : new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" };
            }
        }

        internal static W.Table Build(int rowCount, int columnCount)
        {
            var table = new W.Table(new W.TableProperties { TableWidth = new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" } },
                new W.TableGrid(Enumerable.Range(0, columnCount).Select(_ => new W.GridColumn())));
            for (int r = 0; r < rowCount; r++)
            {
                table.AppendChild(new W.TableRow(Enumerable.Range(0, columnCount).Select(_ => new W.TableCell(new W.Paragraph()))));
            }
            new Table(table, null).Design = TableDesign.TableGrid;
            return table;
        }
    }

    public class Paragraph
    {
        private static uint _drawingId;
        private readonly W.Paragraph _paragraph;
        private readonly OpenXmlPart _part;

        internal Paragraph(W.Paragraph paragraph, OpenXmlPart part)
        {
            _paragraph = paragraph;
            _part = part;
        }

        private W.ParagraphProperties Properties => _paragraph.ParagraphProperties ?? (_paragraph.ParagraphProperties = new W.ParagraphProperties());

        private W.RunProperties LastRunProperties
        {
            get
            {
                var run = _paragraph.Elements<W.Run>().LastOrDefault() ?? _paragraph.AppendChild(new W.Run());
                return run.RunProperties ?? (run.RunProperties = new W.RunProperties());
            }
        }

        public Alignment Alignment
        {
            set
            {
                Properties.Justification = new W.Justification
                {
                    Val = value == Alignment.right ? W.JustificationValues.Right
                        : value == Alignment.center ? W.JustificationValues.Center
                        : value == Alignment.both ? W.JustificationValues.Both : W.JustificationValues.Left
                };
            }
        }

        /// <summary>Adds the text as a new run; tabs and line breaks become Word tabs and breaks.</summary>
        public Paragraph Append(string text)
        {
            var run = new W.Run();
            var lines = (text ?? string.Empty).Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0) run.AppendChild(new W.Break());
                var parts = lines[l].Split('\t');
                for (int t = 0; t < parts.Length; t++)
                {
                    if (t > 0) run.AppendChild(new W.TabChar());
                    if (parts[t].Length > 0) run.AppendChild(new W.Text(parts[t]) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
            _paragraph.AppendChild(run);
            return this;
        }

        public Paragraph Font(string fontName)
        {
            LastRunProperties.RunFonts = new W.RunFonts { Ascii = fontName, HighAnsi = fontName, ComplexScript = fontName };
            return this;
        }

        public Paragraph FontSize(double fontSize)
        {
            // Word stores sizes in half-points, so 10.5 becomes 21. A size such as 10.3 is rounded
            // here (to 21) instead of being refused, while DocX throws for a size that is not a
            // whole or half number.
            LastRunProperties.FontSize = new W.FontSize { Val = ((int)Math.Round(fontSize * 2)).ToString() };
            return this;
        }

        public Paragraph Bold(bool isBold = true)
        {
            LastRunProperties.Bold = isBold ? new W.Bold() : null;
            return this;
        }

        /// <summary>Space after the paragraph in points.</summary>
        public Paragraph SpacingAfter(double spacingAfter)
        {
            Properties.SpacingBetweenLines = new W.SpacingBetweenLines { After = ((int)(spacingAfter * 20)).ToString() };
            return this;
        }

        public Table InsertTableAfterSelf(int rowCount, int columnCount) => new Table(_paragraph.InsertAfterSelf(Table.Build(rowCount, columnCount)), _part);

        public Paragraph AppendPicture(Picture picture)
        {
            // The image file is read and embedded again on each call, into the part that holds
            // this paragraph. The same image appended twice is therefore stored twice, and the
            // file must still exist at this point. DocX embeds the image once, in AddImage.
            string extension = Path.GetExtension(picture.Image.FileName).ToLowerInvariant();
            string contentType = extension == ".png" ? "image/png" : extension == ".gif" ? "image/gif" : extension == ".bmp" ? "image/bmp" : "image/jpeg";
            var imagePart = _part.AddNewPart<ImagePart>(contentType, "rImg" + Guid.NewGuid().ToString("N"));
            using (var stream = File.OpenRead(picture.Image.FileName))
            {
                imagePart.FeedData(stream);
            }

            long cx = picture.Width * 9525L, cy = picture.Height * 9525L;
            uint id = ++_drawingId;
            var graphic = new DocumentFormat.OpenXml.Drawing.Graphic(new DocumentFormat.OpenXml.Drawing.GraphicData(
                new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                        new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties { Id = id, Name = Path.GetFileName(picture.Image.FileName) },
                        new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                    new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                        new DocumentFormat.OpenXml.Drawing.Blip { Embed = _part.GetIdOfPart(imagePart) },
                        new DocumentFormat.OpenXml.Drawing.Stretch(new DocumentFormat.OpenXml.Drawing.FillRectangle())),
                    new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                        new DocumentFormat.OpenXml.Drawing.Transform2D(
                            new DocumentFormat.OpenXml.Drawing.Offset { X = 0, Y = 0 },
                            new DocumentFormat.OpenXml.Drawing.Extents { Cx = cx, Cy = cy }),
                        new DocumentFormat.OpenXml.Drawing.PresetGeometry(new DocumentFormat.OpenXml.Drawing.AdjustValueList())
                        { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle })))
            { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" });
            var inline = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent { Cx = cx, Cy = cy },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties { Id = id, Name = "Picture " + id },
                graphic)
            { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U };
            _paragraph.AppendChild(new W.Run(new W.Drawing(inline)));
            return this;
        }
    }

    public class Image
    {
        internal Image(string fileName)
        {
            FileName = fileName;
        }

        internal string FileName { get; }

        /// <summary>A picture at the image's own pixel size (read from a PNG header; 100 x 100 otherwise).</summary>
        public Picture CreatePicture()
        {
            var header = new byte[24];
            using (var stream = File.OpenRead(FileName))
            {
                stream.Read(header, 0, header.Length);
            }
            bool png = header[1] == 'P' && header[2] == 'N' && header[3] == 'G';
            return png
                ? CreatePicture(header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23], header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19])
                : CreatePicture(100, 100);
        }

        public Picture CreatePicture(int height, int width) => new Picture(this) { Height = height, Width = width };
    }

    public class Picture
    {
        internal Picture(Image image)
        {
            Image = image;
        }

        internal Image Image { get; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; set; }

        /// <summary>Width in pixels.</summary>
        public int Width { get; set; }
    }
}
