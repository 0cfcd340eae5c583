using System.Collections.ObjectModel;

namespace Datasuite.Models.Legend
{
    /// <summary>The channels shown in a chart's legend.</summary>
    public class ChartLegend
    {
        public ObservableCollection<LegendChannel> Channels { get; } = new ObservableCollection<LegendChannel>();
    }
}
