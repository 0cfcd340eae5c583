/*
 * Declares how charts of records are turned into PNG files. Thumbnails come either from a whole
 * DataRecord or from chart settings with series, and full images take a width and height; each
 * method returns a path string.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Datasuite.Models.ChartSettings;
using Datasuite.Models.DataRecord;
using Datasuite.Models.Visualize;

namespace Datasuite.Services.ChartImage
{
    /// <summary>
    /// Draws charts of records into PNG files.
    /// </summary>
    public interface IChartImageService
    {
        string CreateThumbnail(DataRecord dataRecord);
        string CreateThumbnail(ChartSettings chartSettings, ICollection<DataSerie> dataSeries);
        string CreatePng(ChartSettings chartSettings, ObservableCollection<DataSerie> dataSeries, double width, double height);
        string CreatePng(ChartSettings chartSettings, ObservableCollection<DataSerie> dataSeries, double width, double height, string fullPath);
    }
}
