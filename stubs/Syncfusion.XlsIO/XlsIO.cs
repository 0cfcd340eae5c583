// Stand-in for Syncfusion XlsIO (a paid package no registry serves): the interfaces, enums and
// engine entry point that the export engines call. The work is handed on to ClosedXML
// (Implementation/ folder).
using System;
using System.IO;
using Syncfusion.Drawing;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel2013, Xlsx }

    public enum ExcelBordersIndex { EdgeLeft, EdgeRight, EdgeTop, EdgeBottom }

    public enum ExcelLineStyle { None, Thin }

    public enum ExcelHAlign { HAlignLeft, HAlignCenter }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        /// <summary>
        /// This Dispose does nothing, unlike XlsIO, where disposing the engine releases the
        /// workbooks it created. Here each workbook's ClosedXML book is freed only by that
        /// workbook's Close.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        bool UseSystemSeparators { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Create(int numberOfSheets);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IBuiltInDocumentProperties BuiltInDocumentProperties { get; }
        IStyles Styles { get; }
        void SaveAs(Stream stream);
        void Close();
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public interface IBuiltInDocumentProperties
    {
        string Author { get; set; }
        string Company { get; set; }
        string ApplicationName { get; set; }
    }

    public interface IStyles
    {
        IStyle Add(string name);
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        IRange this[string address] { get; }
        IRange Range { get; }
        IRange[] Columns { get; }
        IRange[] Rows { get; }
        int ImportArray(object[,] data, int firstRow, int firstColumn);
        void SaveAs(Stream stream, string separator);
    }

    public interface IRange
    {
        IRange this[string address] { get; }
        string Text { get; set; }
        DateTime DateTime { set; }
        IStyle CellStyle { get; set; }
        string NumberFormat { set; }
        double ColumnWidth { set; }
        void BorderAround();
        void Merge();
        ICommentShape AddComment();
    }

    public interface ICommentShape
    {
        string Text { set; }
        bool AutoSize { set; }
        bool IsVisible { set; }
    }

    public interface IStyle
    {
        void BeginUpdate();
        void EndUpdate();
        Color Color { set; }
        IFont Font { get; }
        IBorders Borders { get; }
        ExcelHAlign HorizontalAlignment { set; }
    }

    public interface IFont
    {
        bool Bold { set; }
    }

    public interface IBorders
    {
        IBorder this[ExcelBordersIndex index] { get; }
    }

    public interface IBorder
    {
        ExcelLineStyle LineStyle { set; }
    }
}
