/*
 * Renders charts of measurement data to PNG files without putting them on screen, either as small
 * thumbnails or as full report images. Each entry point builds an SfChart, fills the eight
 * unit-type axis properties through one of the Build methods, creates one series per channel whose
 * Y axis is looked up from those properties by unit type, and then writes the chart through
 * CreateAndSafePng. The axis properties are shared instance state, so the Build step has to run
 * before any series is made, and calls on one instance must not interleave. Both thumbnail methods
 * return an existing file at their computed path without drawing again, while CreatePng always
 * overwrites its target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Datasuite.Models.ChartSettings;
using Datasuite.Models.DataRecord;
using Datasuite.Models.Visualize;
using Datasuite.Properties;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Entities.Units;
using Syncfusion.UI.Xaml.Charts;

namespace Datasuite.Services.ChartImage
{
    public class ChartImageService : IChartImageService
    {
        /// <summary>
        /// Channel definitions are loaded here so they are ready before the record-based
        /// CreateThumbnail looks up colors and units in them.
        /// </summary>
        public ChartImageService()
        {
            UpdateChannelDefinitions();
        }
        /// <summary>
        /// Colors and unit types for record channels are matched against this list by measurement
        /// definition id.
        /// </summary>
        public List<ChannelInfo> ChannelDefinitions { get; set; }

        /// <summary>
        /// One Y axis per unit type; the Build methods replace all eight together, and GetAxis
        /// hands them to new series, so every series of one unit type in a chart shares a single
        /// axis.
        /// </summary>
        private RangeAxisBase PressureAxis { get; set; }
        private RangeAxisBase TemperatureAxis { get; set; }
        private RangeAxisBase ConductivityAxis { get; set; }
        private RangeAxisBase LengthAxis { get; set; }
        private RangeAxisBase VoltageAxis { get; set; }
        private RangeAxisBase FlowAxis { get; set; }
        private RangeAxisBase ForceAxis { get; set; }
        private RangeAxisBase VolumeAxis { get; set; }

        /// <summary>
        /// Draws every channel of a record against the record body and caches the image per record
        /// id, returning the file path.
        /// </summary>
        public string CreateThumbnail(DataRecord dataRecord)
        {
            // The file name depends only on the record id, so a record is drawn once and later
            // calls reuse that image even if the record's data changes.
            string thumbnailPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GARVIZA", "KolibriDesktop", "Thumbnails", "thmb_" + dataRecord.Header.RecordId + ".png");
            if (File.Exists(thumbnailPath))
            {
                return thumbnailPath;
            }
            // The chart is created before the axes, but nothing reads the axes until the series
            // are made in the loop below, so this order works.
            SfChart chart = BuildEmptyChart();

            // Thumbnails of records use blank, collapsed axes for every unit type, so no saved
            // axis settings apply here.
            BuildThumbnailAxis();

            for (int i = 0; i < dataRecord.AmountOfChannels; i++)
            {
                // Each id in the header matches at most one definition: SingleOrDefault throws
                // when two definitions share the id, and yields null when none does; such a
                // channel is drawn black on an axis of its own.
                ChannelInfo channelInfo = ChannelDefinitions.SingleOrDefault(ch => ch.MeasurementDefinitionId == dataRecord.Header.MeasurementDefinitionsInBody[i]);
                // A definition without a color code, or no matching definition at all, falls back
                // to black.
                Color color = channelInfo?.ColorCode != null
                    ? (Color)ColorConverter.ConvertFromString(channelInfo.ColorCode)
                    : Colors.Black;
                // Y values bind by index: "Values[2]" reads the third value of each body item, so
                // the order of ids in the header must match the order of values in each body
                // entry.
                FastLineSeries serie = new FastLineSeries
                {
                    ItemsSource = dataRecord.Body,
                    XBindingPath = "Time",
                    YBindingPath = "Values[" + i + "]",
                    Label = ChannelInfo.GetMeasurementDefinitionName(dataRecord.Header.MeasurementDefinitionsInBody[i]),
                    IsSeriesVisible = true,
                    Interior = new SolidColorBrush(color),
                    YAxis = GetAxis(channelInfo?.UnitType ?? UnitType.Unknown)
                };
                chart.Series.Add(serie);
            }

            // The series bind to the body as it is when the chart is saved; the returned path is
            // the cached one used on later calls.
            return CreateAndSafePng(thumbnailPath, chart);
        }

        /// <summary>
        /// Draws a small image of a configured chart; the cache key is the sum of the settings' and
        /// the collection's hash codes.
        /// </summary>
        public string CreateThumbnail(ChartSettings chartSettings, ICollection<DataSerie> dataSeries)
        {
            // This is plain int addition, which wraps on overflow in the default unchecked
            // context, and the result may be negative, giving a name such as "thmb_-42.png".
            int hash = chartSettings.GetHashCode() + dataSeries.GetHashCode();

            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GARVIZA", "KolibriDesktop", "Report", $"thmb_{hash}.png");

            // A matching file from an earlier call is returned as it is, and nothing is drawn.
            if (File.Exists(tempPath))
            {
                return tempPath;
            }

            // The axes take zoom, range, inversion and grid settings from the chart settings but
            // stay collapsed and never opposed, because ConfigureThumbnailAxis forces that.
            BuildThumbnailAxis(chartSettings);

            // A 400 by 200 image, twice the default thumbnail size used for records.
            SfChart chart = BuildEmptyChart(400, 200);
            // The primary axis type has to agree with the X binding chosen in GetSerie: TimeSpan
            // values need a TimeSpanAxis, and Date values need a DateTimeAxis.
            if (chartSettings.TimeAxis.DisplayAsTimeSpan)
            {
                // The tiny font size and zero tick length keep labels and ticks out of the small
                // image while grid lines stay visible.
                chart.PrimaryAxis = new TimeSpanAxis
                {
                    ShowGridLines = true,
                    FontSize = 0.01,
                    TickLineSize = 0,
                    OpposedPosition = chartSettings.TimeAxis.OpposedPosition,
                    IsInversed = chartSettings.TimeAxis.IsInversed,
                    ZoomFactor = chartSettings.TimeAxis.ZoomFactor,
                    ZoomPosition = chartSettings.TimeAxis.ZoomPosition,
                };
            }
            else
            {
                chart.PrimaryAxis = new DateTimeAxis
                {
                    ShowGridLines = true,
                    FontSize = 0.01,
                    TickLineSize = 0,
                    OpposedPosition = chartSettings.TimeAxis.OpposedPosition,
                    IsInversed = chartSettings.TimeAxis.IsInversed,
                    ZoomFactor = chartSettings.TimeAxis.ZoomFactor,
                    ZoomPosition = chartSettings.TimeAxis.ZoomPosition,
                };
            }


            // Each series is built by the same GetSerie that report images use, so thumbnails and
            // reports show the same graph types and colors.
            foreach (DataSerie dataSerie in dataSeries)
            {
                XyDataSeries serie = GetSerie(chartSettings, dataSerie);
                chart.Series.Add(serie);
            }

            // The path returned is the one computed above, which CreateAndSafePng also returns.
            CreateAndSafePng(tempPath, chart);
            return tempPath;
        }

        /// <summary>
        /// Turns one data series into a chart series of its configured graph type, with its points
        /// shifted into the configured time zone and bound to the axes built earlier.
        /// </summary>
        private XyDataSeries GetSerie(ChartSettings chartSettings, DataSerie dataSerie)
        {
            // The time zone comes from the saved IANA name, or the system's own zone when none is
            // saved, and every point's date is localized through it.
            DateTimeHelper timeZone = new DateTimeHelper(Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName());
            XyDataSeries serie;
            // Each branch binds the same DataPoint fields and reads the same color, axis and
            // visibility; the kinds differ only in how they draw, and only the line kind takes a
            // stroke thickness.
            switch (dataSerie.Setting.GraphType)
            {
                case GraphType.Line:
                    // ItemsSource is a deferred LINQ projection, so dates are localized when the
                    // chart enumerates the points and not here.
                    serie = new FastLineSeries
                    {
                        ItemsSource = dataSerie.SerieCollection.Select(x => new DataPoint(timeZone.LocalizeDateTime(x.Date), x.TimeSpan, x.Value)),
                        XBindingPath = chartSettings.TimeAxis.DisplayAsTimeSpan ? nameof(DataPoint.TimeSpan) : nameof(DataPoint.Date),
                        YBindingPath = nameof(DataPoint.Value),
                        Label = dataSerie.ChannelName,
                        Interior = new SolidColorBrush(dataSerie.Setting.Color),
                        YAxis = GetAxis(dataSerie.UnitType),
                        ShowEmptyPoints = true,
                        EmptyPointValue = EmptyPointValue.Average,
                        StrokeThickness = dataSerie.Setting.StrokeThickness,
                        Visibility = dataSerie.Setting.IsVisible ? Visibility.Visible : Visibility.Hidden,
                };

                    break;
                case GraphType.Scatter:
                    serie = new FastScatterBitmapSeries
                    {
                        ItemsSource = dataSerie.SerieCollection.Select(x => new DataPoint(timeZone.LocalizeDateTime(x.Date), x.TimeSpan, x.Value)),
                        XBindingPath = chartSettings.TimeAxis.DisplayAsTimeSpan ? nameof(DataPoint.TimeSpan) : nameof(DataPoint.Date),
                        YBindingPath = nameof(DataPoint.Value),
                        Label = dataSerie.ChannelName,
                        Interior = new SolidColorBrush(dataSerie.Setting.Color),
                        YAxis = GetAxis(dataSerie.UnitType),
                        ShowEmptyPoints = true,
                        EmptyPointValue = EmptyPointValue.Average,
                        Visibility = dataSerie.Setting.IsVisible ? Visibility.Visible : Visibility.Hidden,
                };
                    break;
                case GraphType.Columns:
                    serie = new FastColumnBitmapSeries
                {
                        ItemsSource = dataSerie.SerieCollection.Select(x => new DataPoint(timeZone.LocalizeDateTime(x.Date), x.TimeSpan, x.Value)),
                        XBindingPath = chartSettings.TimeAxis.DisplayAsTimeSpan ? nameof(DataPoint.TimeSpan) : nameof(DataPoint.Date),
                        YBindingPath = nameof(DataPoint.Value),
                        Label = dataSerie.ChannelName,
                        Interior = new SolidColorBrush(dataSerie.Setting.Color),
                        YAxis = GetAxis(dataSerie.UnitType),
                        ShowEmptyPoints = true,
                        EmptyPointValue = EmptyPointValue.Average,
                        Visibility = dataSerie.Setting.IsVisible ? Visibility.Visible : Visibility.Hidden,
                };
                    break;
                case GraphType.Area:
                    serie = new AreaSeries
                    {
                        ItemsSource = dataSerie.SerieCollection.Select(x => new DataPoint(timeZone.LocalizeDateTime(x.Date), x.TimeSpan, x.Value)),
                        XBindingPath = chartSettings.TimeAxis.DisplayAsTimeSpan ? nameof(DataPoint.TimeSpan) : nameof(DataPoint.Date),
                        YBindingPath = nameof(DataPoint.Value),
                        Label = dataSerie.ChannelName,
                        Interior = new SolidColorBrush(dataSerie.Setting.Color),
                        YAxis = GetAxis(dataSerie.UnitType),
                        ShowEmptyPoints = true,
                        EmptyPointValue = EmptyPointValue.Average,
                        Visibility = dataSerie.Setting.IsVisible ? Visibility.Visible : Visibility.Hidden,
                };
                    break;
                case GraphType.Spline:
                    serie = new SplineSeries
                {
                        ItemsSource = dataSerie.SerieCollection.Select(x => new DataPoint(timeZone.LocalizeDateTime(x.Date), x.TimeSpan, x.Value)),
                        XBindingPath = chartSettings.TimeAxis.DisplayAsTimeSpan ? nameof(DataPoint.TimeSpan) : nameof(DataPoint.Date),
                        YBindingPath = nameof(DataPoint.Value),
                        Label = dataSerie.ChannelName,
                        Interior = new SolidColorBrush(dataSerie.Setting.Color),
                        YAxis = GetAxis(dataSerie.UnitType),
                        ShowEmptyPoints = true,
                        EmptyPointValue = EmptyPointValue.Average,
                        Visibility = dataSerie.Setting.IsVisible ? Visibility.Visible : Visibility.Hidden,
                };
                    break;
                // An unknown graph type is drawn as a plain line without the configured stroke
                // thickness.
                default:
                    serie = new FastLineSeries
                    {
                        ItemsSource = dataSerie.SerieCollection.Select(x => new DataPoint(timeZone.LocalizeDateTime(x.Date), x.TimeSpan, x.Value)),
                        XBindingPath = chartSettings.TimeAxis.DisplayAsTimeSpan ? nameof(DataPoint.TimeSpan) : nameof(DataPoint.Date),
                        YBindingPath = nameof(DataPoint.Value),
                        Label = dataSerie.ChannelName,
                        Interior = new SolidColorBrush(dataSerie.Setting.Color),
                        YAxis = GetAxis(dataSerie.UnitType),
                        ShowEmptyPoints = true,
                        EmptyPointValue = EmptyPointValue.Average,
                        Visibility = dataSerie.Setting.IsVisible ? Visibility.Visible : Visibility.Hidden,
                    };
                    break;
            }
            return serie;
        }

        /// <summary>
        /// Writes to one fixed report file under the user's Documents folder, so each call
        /// overwrites the image from the call before.
        /// </summary>
        public string CreatePng(ChartSettings chartSettings, ObservableCollection<DataSerie> dataSeries, double width, double height)
        {
            return CreatePng(chartSettings, dataSeries, width, height, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GARVIZA", "KolibriDesktop", "Report", "ReportChart.png"));
        }

        /// <summary>
        /// Draws a full report chart at the given size, with visible axes, headers, label formats
        /// and a legend, and saves it to fullPath, replacing any existing file.
        /// </summary>
        public string CreatePng(ChartSettings chartSettings, ObservableCollection<DataSerie> dataSeries, double width, double height, string fullPath)
        {
            // A white background keeps the saved image opaque, unlike the transparent thumbnails.
            SfChart chart = new SfChart
            {
                Background = Brushes.White,
                Width = width,
                Height = height,
            };

            // As in the thumbnail method, the axis type has to match the X binding that GetSerie
            // picks from the same DisplayAsTimeSpan flag.
            if (chartSettings.TimeAxis.DisplayAsTimeSpan)
            {
                chart.PrimaryAxis = new TimeSpanAxis
                {
                    PlotOffset = 10,
                    LabelsPosition = AxisElementPosition.Outside,
                    EnableScrollBar = false,
                    OpposedPosition = chartSettings.TimeAxis.OpposedPosition,
                    ShowGridLines = chartSettings.TimeAxis.GridLinesVisible,
                    IsInversed = chartSettings.TimeAxis.IsInversed,
                    Visibility = chartSettings.TimeAxis.Visible ? Visibility.Visible : Visibility.Collapsed,
                    ZoomFactor = chartSettings.TimeAxis.ZoomFactor,
                    ZoomPosition = chartSettings.TimeAxis.ZoomPosition
                };
            }
            else
            {
                chart.PrimaryAxis = new DateTimeAxis
                {
                    PlotOffset = 10,
                    LabelsPosition = AxisElementPosition.Outside,
                    EnableScrollBar = false,
                    OpposedPosition = chartSettings.TimeAxis.OpposedPosition,
                    ShowGridLines = chartSettings.TimeAxis.GridLinesVisible,
                    IsInversed = chartSettings.TimeAxis.IsInversed,
                    Visibility = chartSettings.TimeAxis.Visible ? Visibility.Visible : Visibility.Collapsed,
                    ZoomFactor = chartSettings.TimeAxis.ZoomFactor,
                    ZoomPosition = chartSettings.TimeAxis.ZoomPosition
                };
            }

            // Measure and Arrange give the chart, which is never placed in a window, a layout at
            // its own Width and Height so it has a size to render at.
            chart.Measure(new Size(chart.Width, chart.Height));
            chart.Arrange(new Rect(0, 0, chart.Width, chart.Height));

            // Unlike the thumbnail legend, this one is visible and docked to the right of the
            // plot.
            ChartLegend legend = new ChartLegend
            {
                DockPosition = ChartDock.Right,
                Orientation = ChartOrientation.Vertical,
                Visibility = Visibility.Visible,
            };
            chart.Legend = legend;

            // The axes must be built before the loop, because GetSerie reads them through GetAxis.
            BuildAxis(chartSettings);

            foreach (DataSerie dataSerie in dataSeries)
            {
                chart.Series.Add(GetSerie(chartSettings, dataSerie));
            }

            // The path returned is fullPath as passed in.
            return CreateAndSafePng(fullPath, chart);
        }

        /// <summary>
        /// Makes sure the target folder exists, renders the chart into a PNG at path, and returns
        /// that same path.
        /// </summary>
        private static string CreateAndSafePng(string path, SfChart chart)
        {
            // A root or bare path yields null or an empty name here; creation is skipped for null,
            // and the exists check covers the rest.
            string directoryName = Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryName))
            {
                if (directoryName != null)
                {
                    Directory.CreateDirectory(directoryName);
                }
            }

            // File.Create truncates an existing file, so an earlier image at the same path is
            // replaced.
            using (FileStream stream = File.Create(path))
            {
                chart.Save(stream, new PngBitmapEncoder());
            }

            return path;
        }

        /// <summary>
        /// Maps a unit type to its shared axis from the last Build call; an axis that has never
        /// been built is null.
        /// </summary>
        private RangeAxisBase GetAxis(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Pressure:
                    return PressureAxis;
                case UnitType.Temperature:
                    return TemperatureAxis;
                case UnitType.Conductivity:
                    return ConductivityAxis;
                case UnitType.Length:
                    return LengthAxis;
                case UnitType.Voltage:
                    return VoltageAxis;
                case UnitType.Flow:
                    return FlowAxis;
                case UnitType.Force:
                    return ForceAxis;
                case UnitType.Volume:
                    return VolumeAxis;
                // Any other unit type gets a new hidden axis on every call, so such series do not
                // share one.
                default:
                    return GetEmptyNumericalAxis();
            }
        }

        /// <summary>
        /// Resets all eight axes to blank collapsed axes, ignoring any saved axis settings.
        /// </summary>
        private void BuildThumbnailAxis()
        {
            PressureAxis = GetEmptyNumericalAxis();
            TemperatureAxis = GetEmptyNumericalAxis();
            ConductivityAxis = GetEmptyNumericalAxis();
            LengthAxis = GetEmptyNumericalAxis();
            VoltageAxis = GetEmptyNumericalAxis();
            FlowAxis = GetEmptyNumericalAxis();
            ForceAxis = GetEmptyNumericalAxis();
            VolumeAxis = GetEmptyNumericalAxis();
        }

        /// <summary>
        /// Builds the eight axes from their settings, but hidden and never opposed, for thumbnail
        /// use.
        /// </summary>
        private void BuildThumbnailAxis(ChartSettings chartSettings)
        {
            PressureAxis = ConfigureThumbnailAxis(chartSettings.PressureAxis);
            TemperatureAxis = ConfigureThumbnailAxis(chartSettings.TemperatureAxis);
            ConductivityAxis = ConfigureThumbnailAxis(chartSettings.ConductivityAxis);
            LengthAxis = ConfigureThumbnailAxis(chartSettings.LengthAxis);
            VoltageAxis = ConfigureThumbnailAxis(chartSettings.VoltageAxis);
            FlowAxis = ConfigureThumbnailAxis(chartSettings.FlowAxis);
            ForceAxis = ConfigureThumbnailAxis(chartSettings.ForceAxis);
            VolumeAxis = ConfigureThumbnailAxis(chartSettings.VolumeAxis);
        }

        /// <summary>
        /// Builds the eight axes from their settings with visibility, side, header and label format
        /// as configured, for report images.
        /// </summary>
        private void BuildAxis(ChartSettings chartSettings)
        {
            PressureAxis = ConfigureAxis(chartSettings.PressureAxis);
            TemperatureAxis = ConfigureAxis(chartSettings.TemperatureAxis);
            ConductivityAxis = ConfigureAxis(chartSettings.ConductivityAxis);
            LengthAxis = ConfigureAxis(chartSettings.LengthAxis);
            VoltageAxis = ConfigureAxis(chartSettings.VoltageAxis);
            FlowAxis = ConfigureAxis(chartSettings.FlowAxis);
            ForceAxis = ConfigureAxis(chartSettings.ForceAxis);
            VolumeAxis = ConfigureAxis(chartSettings.VolumeAxis);
        }

        /// <summary>
        /// Thumbnail axes keep the range, zoom, inversion and grid settings so the plot matches the
        /// full chart, but they are collapsed and always stay on the default side.
        /// </summary>
        private NumericalAxis ConfigureThumbnailAxis(AxisSettings settings)
        {
            return new NumericalAxis
            {
                ShowGridLines = settings.GridLinesVisible,
                ShowTrackBallInfo = false,
                ZoomFactor = settings.ZoomFactor,
                ZoomPosition = settings.ZoomPosition,
                Minimum = settings.Minimum,
                Maximum = settings.Maximum,
                EnableScrollBar = false,
                OpposedPosition = false,
                IsInversed = settings.IsInversed,
                Visibility = Visibility.Collapsed,
            };
        }

        /// <summary>
        /// A report axis header reads "label (short unit)", for example "Pressure (" plus the
        /// current unit's short name plus ")", and its labels use the decimal count for its unit
        /// type.
        /// </summary>
        private NumericalAxis ConfigureAxis(AxisSettings settings)
        {
            return new NumericalAxis
            {
                ShowGridLines = settings.GridLinesVisible,
                ShowTrackBallInfo = false,
                ZoomFactor = settings.ZoomFactor,
                ZoomPosition = settings.ZoomPosition,
                Minimum = settings.Minimum,
                Maximum = settings.Maximum,
                EnableScrollBar = false,
                OpposedPosition = settings.OpposedPosition,
                IsInversed = settings.IsInversed,
                Visibility = settings.Visible ? Visibility.Visible : Visibility.Collapsed,
                Header = UnitTypeToBaseLabel(settings.UnitType) + " (" + UnitTypeToShortLabel(settings.UnitType) + ")",
                LabelFormat = DecimalCountToFormat(settings.UnitType),
            };
        }

        /// <summary>
        /// Builds a numeric format string from the saved decimal count for the unit type; unit
        /// types not listed keep 2 decimals.
        /// </summary>
        private static string DecimalCountToFormat(UnitType unitType)
        {
            int decimals = 2;
            switch (unitType)
            {
                case UnitType.Pressure:
                    decimals = Settings.Default.PressureDecimals;
                    break;
                case UnitType.Temperature:
                    decimals = Settings.Default.TemperatureDecimals;
                    break;
                case UnitType.Length:
                    decimals = Settings.Default.LengthDecimals;
                    break;
                case UnitType.Conductivity:
                    decimals = Settings.Default.ConductivityDecimals;
                    break;
                case UnitType.Flow:
                    decimals = Settings.Default.FlowDecimals;
                    break;
                case UnitType.Force:
                    decimals = Settings.Default.ForceDecimals;
                    break;
                case UnitType.Volume:
                    decimals = Settings.Default.VolumeDecimals;
                    break;
                case UnitType.Voltage:
                    decimals = Settings.Default.VoltageDecimals;
                    break;
            }
            // The pattern is "0." followed by one zero per decimal: 3 gives "0.000", while 0 or a
            // negative count leaves "0." with no digit places after the point.
            string format = "0.";
            for (int i = 0; i < decimals; i++)
            {
                format+= "0";
            }
            return format;
        }

        /// <summary>
        /// The short name comes from the unit currently selected for this unit type, so headers
        /// follow the user's unit choice.
        /// </summary>
        private static string UnitTypeToShortLabel(UnitType unitType)
        {
            return MitaTix.Shared.Entities.Units.UnitInfo.CurrentUnit(unitType).ShortName;
        }

        /// <summary>
        /// Looks up the localized name for the unit type from the resources; any unit type not
        /// listed gives an empty string, and the header then starts with " (".
        /// </summary>
        private static string UnitTypeToBaseLabel(UnitType unitType)
        {
            string unitTypeName = string.Empty;
            switch (unitType)
            {
                case UnitType.Pressure:
                    unitTypeName = Properties.Resources.Label_Pressure;
                    break;
                case UnitType.Temperature:
                    unitTypeName = Properties.Resources.Label_Temperature;
                    break;
                case UnitType.Length:
                    unitTypeName = Properties.Resources.Label_Length;
                    break;
                case UnitType.Conductivity:
                    unitTypeName = Properties.Resources.Label_Conductivity;
                    break;
                case UnitType.Flow:
                    unitTypeName = Properties.Resources.Label_Flow;
                    break;
                case UnitType.Force:
                    unitTypeName = Properties.Resources.Label_Force;
                    break;
                case UnitType.Volume:
                    unitTypeName = Properties.Resources.Label_Volume;
                    break;
                case UnitType.Voltage:
                    unitTypeName = Properties.Resources.Label_Voltage;
                    break;
            }
            return unitTypeName;
        }

        /// <summary>
        /// A collapsed axis without grid lines, used for thumbnails of records and for unit types
        /// without a dedicated axis.
        /// </summary>
        private static NumericalAxis GetEmptyNumericalAxis()
        {
            return new NumericalAxis
            {
                Visibility = Visibility.Collapsed,
                ShowGridLines = false,
            };
        }

        /// <summary>
        /// Settles the channel list: with nothing saved it takes all known channels, and otherwise
        /// it passes the saved ones through validation.
        /// </summary>
        private void UpdateChannelDefinitions()
        {
            List<ChannelInfo> channelDefinitions = Settings.Default.ChannelDefinitions;

            channelDefinitions = channelDefinitions == null ? ChannelInfo.GetChannels().ToList() : ChannelInfo.GetValidatedChannels(channelDefinitions.ToArray()).ToList();

            // The result is written back to the settings object and kept on the instance, so both
            // hold the same list.
            Settings.Default.ChannelDefinitions = channelDefinitions;
            ChannelDefinitions = channelDefinitions;
        }

        /// <summary>
        /// Creates a transparent chart of the given size with date-time and numeric axes whose
        /// labels and ticks are shrunk almost to nothing, laid out and given a hidden legend.
        /// </summary>
        private SfChart BuildEmptyChart(int width = 200, int height = 100)
        {
            SfChart chart = new SfChart
            {
                Background = Brushes.Transparent,
                PrimaryAxis = new DateTimeAxis
                {
                    ShowGridLines = false,
                    FontSize = 0.01,
                    TickLineSize = 0.01
                },
                SecondaryAxis = new NumericalAxis
                {
                    ShowGridLines = false,
                    FontSize = 0.01,
                    TickLineSize = 0.01
                },
                Width = width,
                Height = height
            };

            // Layout is done here, before series are added, so the chart has a size when it is
            // saved.
            chart.Measure(new Size(chart.Width, chart.Height));
            chart.Arrange(new Rect(0, 0, chart.Width, chart.Height));

            // The legend is hidden and shrunk to one pixel so it takes almost none of the small
            // image.
            ChartLegend legend = new ChartLegend
            {
                DockPosition = ChartDock.Right,
                Orientation = ChartOrientation.Vertical,
                Visibility = Visibility.Hidden,
                Height = 1,
                Width = 1,
            };
            chart.Legend = legend;
            return chart;
        }
    }
}
