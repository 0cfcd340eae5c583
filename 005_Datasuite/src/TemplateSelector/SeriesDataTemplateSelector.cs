/*
 * Maps each DataSerie to one of five chart templates, which are set from outside, by the GraphType
 * in its Setting. It attaches no handlers, so a GraphType change is not picked up by this selector
 * on its own.
 */
using System.Windows;
using System.Windows.Controls;
using Datasuite.Models.ChartSettings;
using Datasuite.Models.Visualize;

namespace Datasuite.TemplateSelector
{
    /// <summary>
    /// Template selector for the DataSeries. Decides which DataTemplate to use, render the graph
    /// </summary>
    public class SeriesDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ColumnSeriesTemplate { get; set; }
        public DataTemplate ScatterSeriesTemplate { get; set; }
        public DataTemplate AreaSeriesTemplate { get; set; }
        public DataTemplate LineSeriesTemplate { get; set; }
        public DataTemplate SplineSeriesTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                // A null item gets no template.
                return null;
            }

            // Non-null items must be a DataSerie, or the cast throws; a null Setting throws
            // NullReferenceException at the switch.
            var dataSerie = (DataSerie)item;

            switch (dataSerie.Setting.GraphType)
            {
                case GraphType.Columns:
                {
                    return ColumnSeriesTemplate;
                }
                case GraphType.Line:
                {
                    return LineSeriesTemplate;
                }
                case GraphType.Spline:
                {
                    return SplineSeriesTemplate;
                }
                case GraphType.Scatter:
                {
                    return ScatterSeriesTemplate;
                }
                case GraphType.Area:
                {
                    return AreaSeriesTemplate;
                }
                // Any GraphType without its own case falls back to the line template, so it
                // returns null if LineSeriesTemplate was never set.
                default:
                {
                    return LineSeriesTemplate;
                }
            }
        }
    }
}
