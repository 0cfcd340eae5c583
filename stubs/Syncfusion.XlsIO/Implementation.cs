// Stand-in for Syncfusion XlsIO's workbook implementation (a paid package no registry serves):
// workbooks, sheets, ranges and styles kept in a ClosedXML workbook, saved as .xlsx by ClosedXML
// or as separated text by the sheet itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO.Implementation
{
    internal class Application : IApplication, IWorkbooks
    {
        public ExcelVersion DefaultVersion { get; set; }
        public bool UseSystemSeparators { get; set; }
        public IWorkbooks Workbooks => this;

        public IWorkbook Create(int numberOfSheets) => new Workbook(numberOfSheets);
    }

    internal class Workbook : IWorkbook, IWorksheets, IBuiltInDocumentProperties, IStyles
    {
        private readonly XLWorkbook _book = new XLWorkbook();
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        public Workbook(int numberOfSheets)
        {
            for (var i = 1; i <= numberOfSheets; i++)
            {
                _sheets.Add(new Worksheet(_book.AddWorksheet("Sheet" + i)));
            }
        }

        public IWorksheets Worksheets => this;
        public IWorksheet this[int index] => _sheets[index];
        public IBuiltInDocumentProperties BuiltInDocumentProperties => this;
        public IStyles Styles => this;

        public string Author { get => _book.Properties.Author; set => _book.Properties.Author = value; }
        public string Company { get => _book.Properties.Company; set => _book.Properties.Company = value; }
        public string ApplicationName { get; set; }

        /// <summary>
        /// The name is ignored and nothing is added to the workbook. XlsIO adds a named style to
        /// the workbook's style collection. Here the style only keeps its settings until it is
        /// given to a range through CellStyle.
        /// </summary>
        public IStyle Add(string name) => new Style(null);

        public void SaveAs(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                _book.SaveAs(buffer);
                if (ApplicationName != null)
                {
                    // ClosedXML has no setting for the application name of the extended properties.
                    using (var package = SpreadsheetDocument.Open(buffer, true))
                    {
                        var properties = package.ExtendedFilePropertiesPart?.Properties;
                        if (properties != null)
                        {
                            properties.Application = new DocumentFormat.OpenXml.ExtendedProperties.Application(ApplicationName);
                        }
                    }
                }
                buffer.WriteTo(stream);
            }
        }

        public void Close() => _book.Dispose();
    }

    internal class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet _sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name { get => _sheet.Name; set => _sheet.Name = value; }
        public IRange this[string address] => new Range(_sheet.Range(address));
        public IRange Range => new Range(UsedRange());

        /// <summary>One range per column of the used range (formatted cells included), counted from its first column.</summary>
        public IRange[] Columns => UsedRange().Columns().Select(c => (IRange)new Range(c.AsRange())).ToArray();

        /// <summary>One range per row of the used range, counted from its first row.</summary>
        public IRange[] Rows => UsedRange().Rows().Select(r => (IRange)new Range(r.AsRange())).ToArray();

        private IXLRange UsedRange() => _sheet.RangeUsed(XLCellsUsedOptions.All) ?? _sheet.Range("A1");

        public int ImportArray(object[,] data, int firstRow, int firstColumn)
        {
            for (var r = 0; r < data.GetLength(0); r++)
            {
                for (var c = 0; c < data.GetLength(1); c++)
                {
                    _sheet.Cell(firstRow + r, firstColumn + c).Value = ToCellValue(data[r, c]);
                }
            }

            return data.GetLength(0);
        }

        internal static XLCellValue ToCellValue(object value)
        {
            switch (value)
            {
                case null: return Blank.Value;
                case string text: return text;
                case DateTime time: return time;
                case bool flag: return flag;
                case IConvertible number when !(number is char): return number.ToDouble(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        /// <summary>
        /// Writes the used range as text lines, each cell as it is displayed: numbers in the thread
        /// culture, dates in their number format. Fields holding the separator are quoted.
        /// </summary>
        public void SaveAs(Stream stream, string separator)
        {
            var used = _sheet.RangeUsed();
            using (var writer = new StreamWriter(stream, Encoding.UTF8, 4096, true))
            {
                if (used == null)
                {
                    return;
                }
                var lastColumn = used.RangeAddress.LastAddress.ColumnNumber;
                for (var row = 1; row <= used.RangeAddress.LastAddress.RowNumber; row++)
                {
                    var fields = Enumerable.Range(1, lastColumn).Select(column => Quote(DisplayText(_sheet.Cell(row, column)), separator));
                    writer.Write(string.Join(separator, fields) + "\r\n");
                }
            }
        }

        private static string Quote(string text, string separator)
        {
            return text.Contains(separator) || text.Contains("\"") || text.Contains("\n")
                ? "\"" + text.Replace("\"", "\"\"") + "\""
                : text;
        }

        private static string DisplayText(IXLCell cell)
        {
            var value = cell.Value;
            if (value.IsDateTime)
            {
                var format = cell.Style.NumberFormat.Format;
                // An Excel date format is read by .NET once its milliseconds are .NET's.
                return string.IsNullOrEmpty(format)
                    ? value.GetDateTime().ToString(CultureInfo.CurrentCulture)
                    : value.GetDateTime().ToString(format.Replace(".000", ".fff"), CultureInfo.CurrentCulture);
            }

            return value.IsNumber ? value.GetNumber().ToString(CultureInfo.CurrentCulture) : value.ToString();
        }
    }

    internal class Range : IRange
    {
        private readonly IXLRange _range;

        public Range(IXLRange range)
        {
            _range = range;
        }

        public IRange this[string address] => new Range(_range.Worksheet.Range(address));

        public string Text
        {
            get => _range.FirstCell().Value.ToString();
            set => _range.Value = value == null ? Blank.Value : (XLCellValue)value;
        }

        public DateTime DateTime
        {
            set => _range.Value = value;
        }

        public IStyle CellStyle
        {
            get => new Style(_range.Style);
            set => ((Style)value).ApplyTo(_range.Style);
        }

        /// <summary>Letters that are no date code (such as the T and Z of ISO times) are quoted, as Excel needs.</summary>
        public string NumberFormat
        {
            set => _range.Style.NumberFormat.Format = Regex.Replace(value, "[A-Za-z-[yMmdDhHsS]]", "\"$0\"");
        }

        public double ColumnWidth
        {
            // Only the width of the range's first column is set. In XlsIO, setting ColumnWidth on
            // a range sets it for every column the range covers.
            set => _range.Worksheet.Column(_range.RangeAddress.FirstAddress.ColumnNumber).Width = value;
        }

        public void BorderAround() => _range.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

        public void Merge() => _range.Merge();

        public ICommentShape AddComment() => new CommentShape(_range.FirstCell().CreateComment());
    }

    internal class CommentShape : ICommentShape
    {
        private readonly IXLComment _comment;

        public CommentShape(IXLComment comment)
        {
            _comment = comment;
        }

        /// <summary>
        /// Each set appends to the comment's text, so setting Text twice keeps both strings. In
        /// XlsIO, setting Text replaces the comment's text.
        /// </summary>
        public string Text { set => _comment.AddText(value); }
        public bool AutoSize { set => _comment.Style.Alignment.AutomaticSize = value; }
        public bool IsVisible { set => _comment.Visible = value; }
    }

    /// <summary>
    /// A named style keeps its settings and copies them onto the cells it is given to; the style
    /// of a range writes each setting straight onto the range's cells.
    /// </summary>
    internal class Style : IStyle, IFont, IBorders
    {
        private readonly IXLStyle _target;
        private Color? _color;
        private bool? _bold;
        private ExcelHAlign? _alignment;
        private readonly Dictionary<ExcelBordersIndex, ExcelLineStyle> _borders = new Dictionary<ExcelBordersIndex, ExcelLineStyle>();

        public Style(IXLStyle target)
        {
            _target = target;
        }

        /// <summary>
        /// In XlsIO, BeginUpdate and EndUpdate bracket a batch of style changes. Here both do
        /// nothing: each setter writes to the range's cells as soon as it is set, and a named style
        /// keeps its settings until ApplyTo.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public Color Color { set => Set(() => _color = value); }
        public IFont Font => this;
        public bool Bold { set => Set(() => _bold = value); }
        public IBorders Borders => this;
        public IBorder this[ExcelBordersIndex index] => new Border(this, index);
        public ExcelHAlign HorizontalAlignment { set => Set(() => _alignment = value); }

        internal void SetBorder(ExcelBordersIndex index, ExcelLineStyle lineStyle) => Set(() => _borders[index] = lineStyle);

        private void Set(Action change)
        {
            change();
            if (_target != null)
            {
                ApplyTo(_target);
            }
        }

        internal void ApplyTo(IXLStyle style)
        {
            if (_color.HasValue)
            {
                style.Fill.BackgroundColor = XLColor.FromArgb(_color.Value.R, _color.Value.G, _color.Value.B);
            }
            if (_bold.HasValue)
            {
                style.Font.Bold = _bold.Value;
            }
            if (_alignment.HasValue)
            {
                style.Alignment.Horizontal = _alignment == ExcelHAlign.HAlignLeft ? XLAlignmentHorizontalValues.Left : XLAlignmentHorizontalValues.Center;
            }
            foreach (var border in _borders)
            {
                var line = border.Value == ExcelLineStyle.Thin ? XLBorderStyleValues.Thin : XLBorderStyleValues.None;
                switch (border.Key)
                {
                    case ExcelBordersIndex.EdgeLeft: style.Border.LeftBorder = line; break;
                    case ExcelBordersIndex.EdgeRight: style.Border.RightBorder = line; break;
                    case ExcelBordersIndex.EdgeTop: style.Border.TopBorder = line; break;
                    case ExcelBordersIndex.EdgeBottom: style.Border.BottomBorder = line; break;
                }
            }
        }
    }

    internal class Border : IBorder
    {
        private readonly Style _style;
        private readonly ExcelBordersIndex _index;

        public Border(Style style, ExcelBordersIndex index)
        {
            _style = style;
            _index = index;
        }

        public ExcelLineStyle LineStyle { set => _style.SetBorder(_index, value); }
    }
}
