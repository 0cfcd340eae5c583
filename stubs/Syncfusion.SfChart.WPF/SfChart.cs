// Stand-in for Syncfusion.SfChart.WPF (Syncfusion.UI.Xaml.Charts), a paid chart control that no
// registry serves. Only the members Datasuite calls; Save draws the series as plain lines (scatter
// series as dots) with WPF's own drawing, with a legend of the series labels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Charts
{
    public enum ChartDock { Left, Top, Right, Bottom, Floating }

    public enum ChartOrientation { Default, Horizontal, Vertical }

    public enum AxisElementPosition { Inside, Outside }

    public enum EmptyPointValue { Zero, Average }

    public struct DoubleRange
    {
        public DoubleRange(double start, double end)
        {
            Start = start;
            End = end;
        }

        public double Start { get; }
        public double End { get; }
    }

    public class ChartLegend : ContentControl
    {
        public ChartDock DockPosition { get; set; }
        public ChartOrientation Orientation { get; set; }
    }

    public abstract class ChartAxis : Control
    {
        public object Header { get; set; }
        public string LabelFormat { get; set; }
        public bool EnableScrollBar { get; set; }
        public bool OpposedPosition { get; set; }
        public bool ShowGridLines { get; set; }
        public bool ShowTrackBallInfo { get; set; }
        public bool IsInversed { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public double ZoomPosition { get; set; }
        public double TickLineSize { get; set; }
        public double PlotOffset { get; set; }
        public AxisElementPosition LabelsPosition { get; set; }
    }

    public abstract class RangeAxisBase : ChartAxis
    {
    }

    public class NumericalAxis : RangeAxisBase
    {
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }

    public class DateTimeAxis : RangeAxisBase
    {
    }

    public class TimeSpanAxis : RangeAxisBase
    {
    }

    public abstract class ChartSeries : Control
    {
        public IEnumerable ItemsSource { get; set; }
        public string Label { get; set; }
        public Brush Interior { get; set; }
        public bool IsSeriesVisible { get; set; } = true;
        public bool ShowEmptyPoints { get; set; }
        public EmptyPointValue EmptyPointValue { get; set; }
    }

    public abstract class XyDataSeries : ChartSeries
    {
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public RangeAxisBase YAxis { get; set; }
    }

    public class FastLineSeries : XyDataSeries
    {
        public double StrokeThickness { get; set; } = 1;
    }

    public class FastScatterBitmapSeries : XyDataSeries
    {
    }

    public class FastColumnBitmapSeries : XyDataSeries
    {
    }

    public class AreaSeries : XyDataSeries
    {
    }

    public class SplineSeries : XyDataSeries
    {
    }

    public class SfChart : Control
    {
        public ChartAxis PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }
        public ChartLegend Legend { get; set; }
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        /// <summary>Draws the chart at its Width and Height and writes it with the encoder.</summary>
        public void Save(Stream stream, BitmapEncoder encoder)
        {
            int width = Math.Max(1, (int)Width), height = Math.Max(1, (int)Height);
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(0, 0, width, height));
                // SfChart saves the control as it is laid out. This stub draws only the data
                // instead, with no axes, tick labels, grid lines or headers. Area, spline and
                // column series all come out as plain lines. Of the axis settings, only Minimum
                // and Maximum are used.
                var series = Series.OfType<XyDataSeries>().Where(s => s.IsSeriesVisible && s.Visibility == Visibility.Visible).ToList();
                bool legend = Legend != null && Legend.Visibility == Visibility.Visible && series.Count > 0;
                var plot = new Rect(4, 4, Math.Max(1, width * (legend ? 0.75 : 1) - 8), Math.Max(1, height - 8));
                var points = series.Select(s => Points(s).ToList()).ToList();
                var xs = points.SelectMany(p => p).Select(p => p.X).ToList();
                double xMin = xs.DefaultIfEmpty(0).Min(), xMax = xs.DefaultIfEmpty(1).Max();
                for (int i = 0; i < series.Count; i++)
                {
                    var axis = series[i].YAxis as NumericalAxis;
                    var ys = points.Where((p, j) => series[j].YAxis == series[i].YAxis).SelectMany(p => p).Select(p => p.Y).ToList();
                    double yMin = axis?.Minimum ?? ys.DefaultIfEmpty(0).Min(), yMax = axis?.Maximum ?? ys.DefaultIfEmpty(1).Max();
                    Point Map(Point p) => new Point(
                        plot.Left + plot.Width * (xMax > xMin ? (p.X - xMin) / (xMax - xMin) : 0.5),
                        plot.Bottom - plot.Height * (yMax > yMin ? (p.Y - yMin) / (yMax - yMin) : 0.5));
                    var brush = series[i].Interior ?? Brushes.Black;
                    var pen = new Pen(brush, (series[i] as FastLineSeries)?.StrokeThickness ?? 1);
                    Point? last = null;
                    foreach (var point in points[i])
                    {
                        var mapped = Map(point);
                        if (series[i] is FastScatterBitmapSeries) context.DrawEllipse(brush, null, mapped, 1.5, 1.5);
                        else if (last.HasValue) context.DrawLine(pen, last.Value, mapped);
                        last = mapped;
                    }
                }
                if (legend)
                {
                    for (int i = 0; i < series.Count; i++)
                    {
                        var text = new FormattedText(series[i].Label ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            new Typeface("Arial"), 11, series[i].Interior ?? Brushes.Black, 1.0);
                        // The legend always sits to the right of the plot here, whatever
                        // DockPosition and Orientation say.
                        context.DrawText(text, new Point(plot.Right + 8, 4 + i * 16));
                    }
                }
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }

        /// <summary>The series' points read through its binding paths; empty values are left out.</summary>
        private static IEnumerable<Point> Points(XyDataSeries series)
        {
            if (series.ItemsSource == null) yield break;
            foreach (var item in series.ItemsSource)
            {
                double? x = ToDouble(Read(item, series.XBindingPath)), y = ToDouble(Read(item, series.YBindingPath));
                // Points with a missing or NaN value are dropped here, and ShowEmptyPoints and
                // EmptyPointValue are not read. SfChart can instead show such points at zero or at
                // the average.
                if (x.HasValue && y.HasValue && !double.IsNaN(y.Value)) yield return new Point(x.Value, y.Value);
            }
        }

        /// <summary>Reads a property path such as "Time" or "Values[2]".</summary>
        private static object Read(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path)) return null;
            int bracket = path.IndexOf('[');
            string name = bracket < 0 ? path : path.Substring(0, bracket);
            object value = item.GetType().GetProperty(name)?.GetValue(item);
            if (bracket >= 0 && value is IList list)
            {
                int index = int.Parse(path.Substring(bracket + 1, path.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
                value = index < list.Count ? list[index] : null;
            }
            return value;
        }

        private static double? ToDouble(object value)
        {
            switch (value)
            {
                case null: return null;
                case DateTime date: return date.Ticks;
                case TimeSpan span: return span.Ticks;
                default: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
