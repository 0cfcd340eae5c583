// Stand-in for Syncfusion DocIO's document body model (a paid package no registry serves):
// sections, paragraphs, text ranges and tables, kept as DocumentFormat.OpenXml elements.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public enum UnderlineStyle { DashHeavy }

    public enum AutoFitType { FitToContent }

    public enum BorderStyle { Cleared, DashSmallGap }

    public interface IWSection
    {
        IWTable AddTable();
        IWParagraph AddParagraph();
    }

    public interface IWParagraph
    {
        IWTextRange AppendText(string text);
    }

    public interface IWTextRange
    {
        WCharacterFormat CharacterFormat { get; }
    }

    public interface IWTable
    {
        void ResetCells(int rows, int columns);
        WTableCell this[int row, int column] { get; }
        void AutoFit(AutoFitType autoFitType);
        RowFormat TableFormat { get; }
        WTableRow FirstRow { get; }
        WTableRow LastRow { get; }
    }

    public class WTextBody
    {
        private readonly OpenXmlCompositeElement _container;

        internal WTextBody(OpenXmlCompositeElement container)
        {
            _container = container;
        }

        public IWParagraph AddParagraph() => new WParagraph(_container.AppendChild(new Paragraph()));
    }

    internal class WSection : WTextBody, IWSection
    {
        private readonly Body _body;

        public WSection(Body body) : base(body)
        {
            _body = body;
        }

        public IWTable AddTable() => new WTable(_body.AppendChild(new Table()));
    }

    internal class WParagraph : IWParagraph
    {
        private readonly Paragraph _paragraph;

        public WParagraph(Paragraph paragraph)
        {
            _paragraph = paragraph;
        }

        public IWTextRange AppendText(string text)
        {
            var run = _paragraph.AppendChild(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
            return new WTextRange(run, value => run.GetFirstChild<Text>().Text = value);
        }
    }

    public class WTextRange : IWTextRange
    {
        private readonly Run _run;
        private readonly Action<string> _setText;

        internal WTextRange(Run run, Action<string> setText)
        {
            _run = run;
            _setText = setText;
        }

        /// <summary>
        /// Text can only be set in this stub, whereas the Text of DocIO's WTextRange can also be
        /// read.
        /// </summary>
        public string Text { set => _setText(value); }

        public WCharacterFormat CharacterFormat => new WCharacterFormat(_run.RunProperties ?? (_run.RunProperties = new RunProperties()));
    }

    public class WCharacterFormat
    {
        private readonly RunProperties _properties;

        internal WCharacterFormat(RunProperties properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Bold can only be set here, whereas DocIO's character format also lets it be read back.
        /// </summary>
        public bool Bold { set => _properties.Bold = value ? new Bold() : null; }

        /// <summary>
        /// The assigned value is ignored in this stub, so every assignment gives a heavy dashed
        /// underline. DocIO applies whichever underline style is set and also lets it be read.
        /// </summary>
        public UnderlineStyle UnderlineStyle { set => _properties.Underline = new Underline { Val = UnderlineValues.DashedHeavy }; }
    }

    internal class WTable : IWTable
    {
        private readonly Table _table;

        public WTable(Table table)
        {
            _table = table;
        }

        /// <summary>Makes an empty table of the given size with single lines on every edge.</summary>
        public void ResetCells(int rows, int columns)
        {
            _table.RemoveAllChildren();
            var properties = _table.AppendChild(new TableProperties { TableWidth = new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" } });
            var borders = new Borders(() => new[] { properties.TableBorders ?? (properties.TableBorders = new TableBorders()) });
            borders.BorderType = BorderStyle.Cleared;
            borders.SetAll(BorderValues.Single);
            _table.AppendChild(new TableGrid(Enumerable.Range(0, columns).Select(c => new GridColumn())));
            for (var r = 0; r < rows; r++)
            {
                _table.AppendChild(new TableRow(Enumerable.Range(0, columns).Select(c =>
                    new TableCell(new TableCellProperties(new TableCellWidth { Type = TableWidthUnitValues.Auto, Width = "0" })))));
            }
        }

        public WTableCell this[int row, int column] => new WTableCell(_table.Elements<TableRow>().ElementAt(row).Elements<TableCell>().ElementAt(column));

        public void AutoFit(AutoFitType autoFitType)
        {
            var properties = _table.GetFirstChild<TableProperties>();
            properties.TableWidth = new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" };
            properties.TableLayout = new TableLayout { Type = TableLayoutValues.Autofit };
        }

        public RowFormat TableFormat => new RowFormat(new Borders(() => new[] { _table.GetFirstChild<TableProperties>().TableBorders }));

        public WTableRow FirstRow => new WTableRow(_table.Elements<TableRow>().First());

        public WTableRow LastRow => new WTableRow(_table.Elements<TableRow>().Last());
    }

    public class WTableCell : WTextBody
    {
        internal WTableCell(TableCell cell) : base(cell)
        {
        }
    }

    public class WTableRow
    {
        internal WTableRow(TableRow row)
        {
            // A row's borders are those of its cells.
            RowFormat = new RowFormat(new Borders(() => row.Elements<TableCell>().Select(cell =>
                cell.TableCellProperties.TableCellBorders ?? (cell.TableCellProperties.TableCellBorders = new TableCellBorders()))));
        }

        public RowFormat RowFormat { get; }
    }

    public class RowFormat
    {
        internal RowFormat(Borders borders)
        {
            Borders = borders;
        }

        public Borders Borders { get; }
    }

    /// <summary>The edges of a table (tblBorders) or of the cells of a row (tcBorders).</summary>
    public class Borders
    {
        private readonly Func<IEnumerable<OpenXmlCompositeElement>> _targets;

        internal Borders(Func<IEnumerable<OpenXmlCompositeElement>> targets)
        {
            _targets = targets;
        }

        public BorderStyle BorderType { set => SetAll(Value(value)); }

        public Border Top => new Border(line => Set(line, top: true));

        public Border Bottom => new Border(line => Set(line, top: false));

        internal static BorderValues Value(BorderStyle style) => style == BorderStyle.DashSmallGap ? BorderValues.DashSmallGap : BorderValues.Nil;

        internal void SetAll(BorderValues line)
        {
            foreach (var target in _targets())
            {
                if (target is TableBorders table)
                {
                    table.TopBorder = Line<TopBorder>(line);
                    table.LeftBorder = Line<LeftBorder>(line);
                    table.BottomBorder = Line<BottomBorder>(line);
                    table.RightBorder = Line<RightBorder>(line);
                    table.InsideHorizontalBorder = Line<InsideHorizontalBorder>(line);
                    table.InsideVerticalBorder = Line<InsideVerticalBorder>(line);
                }
                else if (target is TableCellBorders cell)
                {
                    cell.TopBorder = Line<TopBorder>(line);
                    cell.LeftBorder = Line<LeftBorder>(line);
                    cell.BottomBorder = Line<BottomBorder>(line);
                    cell.RightBorder = Line<RightBorder>(line);
                }
            }
        }

        private void Set(BorderValues line, bool top)
        {
            foreach (var target in _targets())
            {
                if (target is TableBorders table)
                {
                    if (top) table.TopBorder = Line<TopBorder>(line); else table.BottomBorder = Line<BottomBorder>(line);
                }
                else if (target is TableCellBorders cell)
                {
                    if (top) cell.TopBorder = Line<TopBorder>(line); else cell.BottomBorder = Line<BottomBorder>(line);
                }
            }
        }

        private static T Line<T>(BorderValues line) where T : BorderType, new()
        {
            return new T { Val = line, Size = 4U, Space = 0U, Color = "auto" };
        }
    }

    public class Border
    {
        private readonly Action<BorderValues> _set;

        internal Border(Action<BorderValues> set)
        {
            _set = set;
        }

        public BorderStyle BorderType { set => _set(Borders.Value(value)); }
    }
}
