/*
 * Drives a chart view over measurement series that live in the shared SelectedDataRecords
 * singleton, so the series outlast this view model and are shared with anything else that reads
 * that singleton. For each of eight unit types it derives axis limits and a tick step from the
 * data, the decimal-place settings and the user's axis overrides. It re-announces those values
 * whenever the series, the chart settings or one axis changes. A combined legend holds one entry
 * per channel name and is kept in step with the visibility flags of the individual series in both
 * directions. Selection changes arrive through the singleton's PropertyChanged event, which
 * rebuilds the legend, re-hooks graph-type changes to a redraw and refreshes every binding at
 * once. On arrival the view model either loads the single record passed as a navigation parameter
 * or redraws the current selection, and on leaving it hands the chart settings back to the
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Units;
using Datasuite.Annotations;
using Datasuite.Models;
using Datasuite.Models.Visualize;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Views.Navigation;
using NuGet;
using Syncfusion.UI.Xaml.Charts;
using ChartSettings = Datasuite.Models.ChartSettings.ChartSettings;
using GraphSettings = Datasuite.Models.ChartSettings.GraphSettings;
using ChartSerieCollection = System.Collections.ObjectModel.ObservableCollection<Datasuite.Models.Visualize.DataSerie>;
using Datasuite.Models.Legend;
using ChartLegend = Datasuite.Models.Legend.ChartLegend;
using Settings = Datasuite.Properties.Settings;

namespace Datasuite.ViewModels
{
    /// <summary>
    /// Graph-based view model whose bindable values are all exposed through property-change
    /// notifications; most derived values, such as axis limits, dates and commands, are recomputed
    /// on each read rather than cached.
    /// </summary>
    public class VisualizeViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Channel list taken from the application settings after validation; filled once by
        /// UpdateChannelDefinitions during construction.
        /// </summary>
        private List<ChannelInfo> _channelDefinitions;

        /// <summary>
        /// Used to move to another view and to read the parameter passed on arrival.
        /// </summary>
        private readonly IViewNavigationService _navigationService;
        /// <summary>
        /// Reads a single record by the string passed as navigation parameter.
        /// </summary>
        private readonly IMeasurementFileService _fileService;

        /// <summary>
        /// Holds the axis overrides and zoom factors that every Interval getter consults; it is
        /// replaced only through the ChartSettings property so that the derived axis values get
        /// re-announced.
        /// </summary>
        private ChartSettings _chartSettings;
        private ChartLegend _combinedLegend;
        /// <summary>
        /// Exposed for the view; nothing in this class reads it.
        /// </summary>
        private bool _combinedLegendActive;
        /// <summary>
        /// Toggled by CustomizeCommand and forced on by CustomizeChannelCommand.
        /// </summary>
        private bool _isCustomizing;
        /// <summary>
        /// Set by CustomizeChannel only; Customize leaves it unchanged when it toggles
        /// IsCustomizing.
        /// </summary>
        private bool _isCustomizingGraph;

        #region Ctor

        /// <summary>
        /// The order of steps matters: ChartSettings must exist before the axis handlers are
        /// attached, and CombinedLegend must exist before InitializeCombinedLegend clears its
        /// channels. The notifications raised by the setters here reach no listener, because no one
        /// can subscribe to PropertyChanged before the constructor returns.
        /// </summary>
        public VisualizeViewModel(IViewNavigationService navigationService, IMeasurementFileService fileService)
        {
            _navigationService = navigationService;
            _fileService = fileService;            

            // Builds the three snippet actions first; this depends on no other state.
            InitializeDirectActions();

            // Starts from fresh default settings; the settings stored in the singleton by
            // NavigatedFrom are not read back here.
            ChartSettings = new ChartSettings();

            // initialize selected records with the records of the current selection
            // to make sure they are in sync after loading measurement.
            SelectedRecords = new ObservableCollection<Models.DataRecord.DataRecord>(SelectedDataRecords.Instance.Records);
            // Must be assigned before the next call, which clears and refills its Channels.
            CombinedLegend = new ChartLegend();
            InitializeCombinedLegend();                        

            // Loads the channel definitions from the application settings and writes the validated
            // list back.
            UpdateChannelDefinitions();

            IsCustomizing = false;

            // Register on events to recieve notifications on changed selection and to
            // update axis if the unit of the axis changed.
            SelectedDataRecords.Instance.PropertyChanged += SelectionChanged;

            // Each axis handler re-announces only the three public values of its own axis,
            // whatever property of that axis changed. The handlers are attached to the axis
            // objects of the ChartSettings instance created above. The private IntervalCount is
            // not announced here, because a binding cannot read a private property.
            ChartSettings.PressureAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(PressureInterval));
                OnPropertyChanged(nameof(PressureIntervalMin));
                OnPropertyChanged(nameof(PressureIntervalMax));
            };

            ChartSettings.TemperatureAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(TemperatureInterval));
                OnPropertyChanged(nameof(TemperatureIntervalMin));
                OnPropertyChanged(nameof(TemperatureIntervalMax));
            };

            ChartSettings.LengthAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(LengthInterval));
                OnPropertyChanged(nameof(LengthIntervalMin));
                OnPropertyChanged(nameof(LengthIntervalMax));
            };

            ChartSettings.ConductivityAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(ConductivityInterval));
                OnPropertyChanged(nameof(ConductivityIntervalMin));
                OnPropertyChanged(nameof(ConductivityIntervalMax));
            };

            ChartSettings.FlowAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(FlowInterval));
                OnPropertyChanged(nameof(FlowIntervalMin));
                OnPropertyChanged(nameof(FlowIntervalMax));
            };

            ChartSettings.VoltageAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(VoltageInterval));
                OnPropertyChanged(nameof(VoltageIntervalMin));
                OnPropertyChanged(nameof(VoltageIntervalMax));
            };

            ChartSettings.ForceAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(ForceInterval));
                OnPropertyChanged(nameof(ForceIntervalMin));
                OnPropertyChanged(nameof(ForceIntervalMax));
            };

            ChartSettings.VolumeAxis.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(VolumeInterval));
                OnPropertyChanged(nameof(VolumeIntervalMin));
                OnPropertyChanged(nameof(VolumeIntervalMax));
            };
        }

        /// <summary>
        /// Runs on any property change of the selection singleton, not only on record changes, so
        /// every notification from it triggers the full refresh below.
        /// </summary>
        private void SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // New records got selected so update graph.

            // It's necessary to deregister events before getting looped references and a crash because of it
            foreach (var serie in DataSeries)
            {
                // Removing before adding keeps exactly one UpdateGraph subscription per setting;
                // otherwise a setting that stays in the series across selections would gain one
                // more handler per change and redraw that many times.
                serie.Setting.GraphTypeChanged -= UpdateGraph;
                serie.Setting.GraphTypeChanged += UpdateGraph;
            }

            // Refilled in place rather than replaced, so views bound to this collection instance
            // see the clear and the additions as collection changes, and the SelectedRecords
            // setter is bypassed.
            SelectedRecords.Clear();
            SelectedRecords.AddRange(SelectedDataRecords.Instance.Records);

            // The legend is rebuilt from the current series before the change is announced. The
            // shared series were replaced without the DataSeries setter, so an empty name tells
            // the bindings that every property changed: the series, the axis limits, steps and
            // dates derived from them, and the record names derived from SelectedRecords.
            InitializeCombinedLegend();
            OnPropertyChanged(string.Empty);
        }
        #endregion

        #region Axis limit calculations

        /// <summary>
        /// For a list, Equals is reference equality, so assigning a new list with the same content
        /// still notifies.
        /// </summary>
        public List<ChannelInfo> ChannelDefinitions
        {
            get { return _channelDefinitions; }
            set
            {
                if (Equals(_channelDefinitions, value)) return;
                _channelDefinitions = value;
                OnPropertyChanged(nameof(ChannelDefinitions));
            }
        }

        public ChartSettings ChartSettings
        {
            get { return _chartSettings; }
            set
            {
                if (Equals(_chartSettings, value)) return;
                // Replacing the settings object changes every axis override and zoom factor at
                // once, so the derived values of all eight units are announced before the settings
                // themselves.
                _chartSettings = value;

                // update axis settings in ui
                OnPropertyChanged(nameof(PressureIntervalMin));
                OnPropertyChanged(nameof(PressureIntervalCount));
                OnPropertyChanged(nameof(PressureInterval));
                OnPropertyChanged(nameof(PressureIntervalMax));

                OnPropertyChanged(nameof(TemperatureIntervalMin));
                OnPropertyChanged(nameof(TemperatureIntervalCount));
                OnPropertyChanged(nameof(TemperatureInterval));
                OnPropertyChanged(nameof(TemperatureIntervalMax));

                OnPropertyChanged(nameof(LengthIntervalMin));
                OnPropertyChanged(nameof(LengthIntervalCount));
                OnPropertyChanged(nameof(LengthInterval));
                OnPropertyChanged(nameof(LengthIntervalMax));

                OnPropertyChanged(nameof(ConductivityIntervalMin));
                OnPropertyChanged(nameof(ConductivityIntervalCount));
                OnPropertyChanged(nameof(ConductivityInterval));
                OnPropertyChanged(nameof(ConductivityIntervalMax));

                OnPropertyChanged(nameof(FlowIntervalMin));
                OnPropertyChanged(nameof(FlowIntervalCount));
                OnPropertyChanged(nameof(FlowInterval));
                OnPropertyChanged(nameof(FlowIntervalMax));

                OnPropertyChanged(nameof(VoltageIntervalMin));
                OnPropertyChanged(nameof(VoltageIntervalCount));
                OnPropertyChanged(nameof(VoltageInterval));
                OnPropertyChanged(nameof(VoltageIntervalMax));

                OnPropertyChanged(nameof(ForceIntervalMin));
                OnPropertyChanged(nameof(ForceIntervalCount));
                OnPropertyChanged(nameof(ForceInterval));
                OnPropertyChanged(nameof(ForceIntervalMax));

                OnPropertyChanged(nameof(VolumeIntervalMin));
                OnPropertyChanged(nameof(VolumeIntervalCount));
                OnPropertyChanged(nameof(VolumeInterval));
                OnPropertyChanged(nameof(VolumeIntervalMax));

                OnPropertyChanged(nameof(ChartSettings));
            }
        }

        #region Pressure

        /// <summary>
        /// With no override, this takes the smallest value of each pressure series, then the
        /// smallest of those, lowered by one display step. Example: with 2 pressure decimals the
        /// step is 0.01, so a lowest value of 1.00 gives 0.99. A null aggregate passes through as
        /// null.
        /// </summary>
        public double? PressureIntervalMin
        {
            get
            {
                // prefer pressure axis minimum setting
                if (ChartSettings.PressureAxis.Minimum != null) return ChartSettings.PressureAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Pressure).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - PressureMinDifference : null;
            }
        }

        /// <summary>
        /// Mirror of the minimum: the largest pressure value raised by one display step, so a
        /// highest value of 1.10 at 2 decimals gives 1.11. An override, when set, wins without
        /// looking at the data.
        /// </summary>
        public double? PressureIntervalMax
        {
            get
            {
                // prefer pressure axis maximum setting
                if (ChartSettings.PressureAxis.Maximum != null) return ChartSettings.PressureAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Pressure).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + PressureMinDifference : null;
            }
        }

        /// <summary>
        /// Returns the display step as the tick interval while the span holds at most 15 steps, and
        /// null otherwise. Continuing the example with zoom factor 1: the span from 0.99 to 1.11 is
        /// 0.12, or 12 steps, so the interval is 0.01. A highest value of 2.00 gives a span of
        /// 1.02, 102 steps, and therefore null.
        /// </summary>
        public double? PressureInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return PressureIntervalCount > 15 ? null : (double?)PressureMinDifference;
            }
        }

        /// <summary>
        /// Number of display steps in the axis span, scaled by the axis zoom factor. The ?? applies
        /// to the whole quotient: lifted arithmetic yields null when either limit is null, and 10
        /// is substituted, which is at most 15, so an axis without limits still gets the step as
        /// its interval. Example: 102 steps at zoom factor 0.1 gives 10.2, which brings the
        /// interval back.
        /// </summary>
        private double PressureIntervalCount
        {
            get
            {
                return ((PressureIntervalMax - PressureIntervalMin) * ChartSettings.PressureAxis.ZoomFactor) / PressureMinDifference ?? 10;
            }
        }

        /// <summary>
        /// One unit in the last displayed decimal: 2 decimals give 1/10^2 = 0.01, and 0 decimals
        /// give 1. It is read from the settings on every get, so a changed decimal count affects
        /// the next read of every pressure value.
        /// </summary>
        private double PressureMinDifference
        {
            get
            {
                return 1d/Math.Pow(10d, Settings.Default.PressureDecimals);
            }
        }

        #endregion

        #region Temperature

        /// <summary>
        /// Same rule as the pressure minimum, using the temperature series, the temperature axis
        /// override and the temperature decimal setting.
        /// </summary>
        public double? TemperatureIntervalMin
        {
            get
            {
                // prefer temperature axis minimum setting
                if (ChartSettings.TemperatureAxis.Minimum != null) return ChartSettings.TemperatureAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Temperature).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - TemperatureMinDifference : null;
            }
        }


        /// <summary>
        /// Same rule as the pressure maximum, for temperature series.
        /// </summary>
        public double? TemperatureIntervalMax
        {
            get
            {
                // prefer temperature axis maximum setting
                if (ChartSettings.TemperatureAxis.Maximum != null) return ChartSettings.TemperatureAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Temperature).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + TemperatureMinDifference : null;
            }
        }

        public double? TemperatureInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return TemperatureIntervalCount > 15 ? null : (double?)TemperatureMinDifference;
            }
        }

        /// <summary>
        /// Same trace as for pressure: data from 20.0 to 25.0 at 1 temperature decimal gives limits
        /// 19.9 and 25.1, a span of 5.2, 52 steps at zoom factor 1, and so a null
        /// TemperatureInterval.
        /// </summary>
        private double TemperatureIntervalCount => ((TemperatureIntervalMax - TemperatureIntervalMin)  * ChartSettings.TemperatureAxis.ZoomFactor) / TemperatureMinDifference ?? 10;

        /// <summary>
        /// Step of the last displayed temperature decimal, recomputed on each read.
        /// </summary>
        private double TemperatureMinDifference => 1d / Math.Pow(10d, Settings.Default.TemperatureDecimals);

        #endregion

        #region Length

        /// <summary>
        /// Same rule as the pressure minimum, applied to length series and the length axis.
        /// </summary>
        public double? LengthIntervalMin
        {
            get
            {
                // prefer length axis minimum setting
                if (ChartSettings.LengthAxis.Minimum != null) return ChartSettings.LengthAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Length).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - LengthMinDifference : null;
            }
        }

        /// <summary>
        /// Same rule as the pressure maximum, applied to length series.
        /// </summary>
        public double? LengthIntervalMax
        {
            get
            {
                // prefer length axis maximum setting
                if (ChartSettings.LengthAxis.Maximum != null) return ChartSettings.LengthAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Length).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + LengthMinDifference : null;
            }
        }

        public double? LengthInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return LengthIntervalCount > 15 ? null : (double?)LengthMinDifference;
            }
        }

        /// <summary>
        /// When both length overrides are set the data is not consulted: overrides 0 and 1 at 3
        /// decimals give a step of 0.001 and 1000 steps, so LengthInterval is null.
        /// </summary>
        private double LengthIntervalCount => ((LengthIntervalMax - LengthIntervalMin) * ChartSettings.LengthAxis.ZoomFactor) / LengthMinDifference ?? 10;

        private double LengthMinDifference => 1d / Math.Pow(10d, Settings.Default.LengthDecimals);

        #endregion

        #region Conductivity

        /// <summary>
        /// Same rule as the pressure minimum, applied to conductivity series and the conductivity
        /// axis.
        /// </summary>
        public double? ConductivityIntervalMin
        {
            get
            {
                // prefer conductivity axis minimum setting
                if (ChartSettings.ConductivityAxis.Minimum != null) return ChartSettings.ConductivityAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Conductivity).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - ConductivityMinDifference : null;
            }
        }

        /// <summary>
        /// Same rule as the pressure maximum, applied to conductivity series.
        /// </summary>
        public double? ConductivityIntervalMax
        {
            get
            {
                // prefer conductivity axis maximum setting
                if (ChartSettings.ConductivityAxis.Maximum != null) return ChartSettings.ConductivityAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Conductivity).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + ConductivityMinDifference : null;
            }
        }

        public double? ConductivityInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return ConductivityIntervalCount > 15 ? null : (double?)ConductivityMinDifference;
            }
        }

        /// <summary>
        /// The limits can come from different sources: an override minimum of 0 and a maximum of 15
        /// taken from the data, at 0 decimals, give 15 steps, the largest count that still yields
        /// an interval.
        /// </summary>
        private double ConductivityIntervalCount => ((ConductivityIntervalMax - ConductivityIntervalMin) * ChartSettings.ConductivityAxis.ZoomFactor) / ConductivityMinDifference ?? 10;

        private double ConductivityMinDifference => 1d / Math.Pow(10d, Settings.Default.ConductivityDecimals);

        #endregion

        #region Flow

        /// <summary>
        /// Same rule as the pressure minimum, applied to flow series and the flow axis.
        /// </summary>
        public double? FlowIntervalMin
        {
            get
            {
                // prefer flow axis minimum setting
                if (ChartSettings.FlowAxis.Minimum != null) return ChartSettings.FlowAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Flow).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - FlowMinDifference : null;
            }
        }

        /// <summary>
        /// Same rule as the pressure maximum, applied to flow series.
        /// </summary>
        public double? FlowIntervalMax
        {
            get
            {
                // prefer flow axis maximum setting
                if (ChartSettings.FlowAxis.Maximum != null) return ChartSettings.FlowAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Flow).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + FlowMinDifference : null;
            }
        }

        public double? FlowInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return FlowIntervalCount > 15 ? null : (double?)FlowMinDifference;
            }
        }

        /// <summary>
        /// A zoom factor of 0 makes the count 0, so the step is used as the interval whatever the
        /// span.
        /// </summary>
        private double FlowIntervalCount => ((FlowIntervalMax - FlowIntervalMin) * ChartSettings.FlowAxis.ZoomFactor) / FlowMinDifference ?? 10;

        private double FlowMinDifference => 1d / Math.Pow(10d, Settings.Default.FlowDecimals);

        #endregion

        #region Voltage

        /// <summary>
        /// Same rule as the pressure minimum, applied to voltage series and the voltage axis.
        /// </summary>
        public double? VoltageIntervalMin
        {
            get
            {
                // prefer voltage axis minimum setting
                if (ChartSettings.VoltageAxis.Minimum != null) return ChartSettings.VoltageAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Voltage).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - VoltageMinDifference : null;
            }
        }

        /// <summary>
        /// Same rule as the pressure maximum, applied to voltage series.
        /// </summary>
        public double? VoltageIntervalMax
        {
            get
            {
                // prefer voltage axis maximum setting
                if (ChartSettings.VoltageAxis.Maximum != null) return ChartSettings.VoltageAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Voltage).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + VoltageMinDifference : null;
            }
        }

        public double? VoltageInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return VoltageIntervalCount > 15 ? null : (double?)VoltageMinDifference;
            }
        }

        /// <summary>
        /// Same step count as for pressure, using the voltage limits, the voltage zoom factor and
        /// the voltage decimals.
        /// </summary>
        private double VoltageIntervalCount => ((VoltageIntervalMax - VoltageIntervalMin) * ChartSettings.VoltageAxis.ZoomFactor) / VoltageMinDifference ?? 10;

        private double VoltageMinDifference => 1d / Math.Pow(10d, Settings.Default.VoltageDecimals);

        #endregion

        #region Force

        /// <summary>
        /// Same rule as the pressure minimum, applied to force series and the force axis.
        /// </summary>
        public double? ForceIntervalMin
        {
            get
            {
                // prefer force axis minimum setting
                if (ChartSettings.ForceAxis.Minimum != null) return ChartSettings.ForceAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Force).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - ForceMinDifference : null;
            }
        }

        /// <summary>
        /// Same rule as the pressure maximum, applied to force series.
        /// </summary>
        public double? ForceIntervalMax
        {
            get
            {
                // prefer force axis maximum setting
                if (ChartSettings.ForceAxis.Maximum != null) return ChartSettings.ForceAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Force).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + ForceMinDifference : null;
            }
        }

        public double? ForceInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return ForceIntervalCount > 15 ? null : (double?)ForceMinDifference;
            }
        }

        /// <summary>
        /// Same step count as for pressure, using the force limits, zoom factor and decimals.
        /// </summary>
        private double ForceIntervalCount => ((ForceIntervalMax - ForceIntervalMin) * ChartSettings.ForceAxis.ZoomFactor) / ForceMinDifference ?? 10;

        private double ForceMinDifference => 1d / Math.Pow(10d, Settings.Default.ForceDecimals);

        #endregion

        #region Volume

        /// <summary>
        /// Same rule as the pressure minimum, applied to volume series and the volume axis.
        /// </summary>
        public double? VolumeIntervalMin
        {
            get
            {
                // prefer volume axis minimum setting
                if (ChartSettings.VolumeAxis.Minimum != null) return ChartSettings.VolumeAxis.Minimum;

                var min = DataSeries.Where(x => x.UnitType == UnitType.Volume).Min(y => y.SerieCollection.Select(z => z.Value).Min());
                return min != null ? min - VolumeMinDifference : null;
            }
        }

        /// <summary>
        /// Same rule as the pressure maximum, applied to volume series.
        /// </summary>
        public double? VolumeIntervalMax
        {
            get
            {
                // prefer volume axis maximum setting
                if (ChartSettings.VolumeAxis.Maximum != null) return ChartSettings.VolumeAxis.Maximum;

                var max = DataSeries.Where(x => x.UnitType == UnitType.Volume).Max(y => y.SerieCollection.Select(z => z.Value).Max());
                return max != null ? max + VolumeMinDifference : null;
            }
        }

        public double? VolumeInterval
        {
            get
            {
                // if there are more than 15 intervals wpf chart will draw memory only a single interval
                return VolumeIntervalCount > 15 ? null : (double?)VolumeMinDifference;
            }
        }

        /// <summary>
        /// Same step count as for pressure, using the volume limits, zoom factor and decimals.
        /// </summary>
        private double VolumeIntervalCount => ((VolumeIntervalMax - VolumeIntervalMin) * ChartSettings.VolumeAxis.ZoomFactor) / VolumeMinDifference ?? 10;

        private double VolumeMinDifference => 1d / Math.Pow(10d, Settings.Default.VolumeDecimals);

        #endregion

        /// <summary>
        /// Fixed range from 1 to 20, created anew on each read.
        /// </summary>
        public DoubleRange Range => new DoubleRange(1, 20);

        #endregion

        #region Data series

        /// <summary>
        ///  Selected Series to display in graph
        /// </summary>
        /// <remarks>
        /// Graph items selected in its own setting.
        /// Stored so that they remain static if other measurements get selected/unselected
        /// </remarks>
        public ChartSerieCollection DataSeries
        {
            // Reads through to the shared singleton, so every instance of this view model, and any
            // other code using SelectedDataRecords.Instance, sees the same collection.
            get { return SelectedDataRecords.Instance.CurrentDataSeries; }
            set
            {
                // Compares instances: only a different collection object gets stored and
                // announced, which is why UpdateGraph builds a new collection rather than
                // refilling this one.
                if (Equals(DataSeries, value)) return;
                SelectedDataRecords.Instance.CurrentDataSeries = value;

                // update axis settings in ui
                OnPropertyChanged(nameof(PressureIntervalMin));
                OnPropertyChanged(nameof(PressureIntervalCount));
                OnPropertyChanged(nameof(PressureInterval));
                OnPropertyChanged(nameof(PressureIntervalMax));

                OnPropertyChanged(nameof(TemperatureIntervalMin));
                OnPropertyChanged(nameof(TemperatureIntervalCount));
                OnPropertyChanged(nameof(TemperatureInterval));
                OnPropertyChanged(nameof(TemperatureIntervalMax));

                OnPropertyChanged(nameof(LengthIntervalMin));
                OnPropertyChanged(nameof(LengthIntervalCount));
                OnPropertyChanged(nameof(LengthInterval));
                OnPropertyChanged(nameof(LengthIntervalMax));

                OnPropertyChanged(nameof(ConductivityIntervalMin));
                OnPropertyChanged(nameof(ConductivityIntervalCount));
                OnPropertyChanged(nameof(ConductivityInterval));
                OnPropertyChanged(nameof(ConductivityIntervalMax));

                OnPropertyChanged(nameof(FlowIntervalMin));
                OnPropertyChanged(nameof(FlowIntervalCount));
                OnPropertyChanged(nameof(FlowInterval));
                OnPropertyChanged(nameof(FlowIntervalMax));

                OnPropertyChanged(nameof(VoltageIntervalMin));
                OnPropertyChanged(nameof(VoltageIntervalCount));
                OnPropertyChanged(nameof(VoltageInterval));
                OnPropertyChanged(nameof(VoltageIntervalMax));

                OnPropertyChanged(nameof(ForceIntervalMin));
                OnPropertyChanged(nameof(ForceIntervalCount));
                OnPropertyChanged(nameof(ForceInterval));
                OnPropertyChanged(nameof(ForceIntervalMax));

                OnPropertyChanged(nameof(VolumeIntervalMin));
                OnPropertyChanged(nameof(VolumeIntervalCount));
                OnPropertyChanged(nameof(VolumeInterval));
                OnPropertyChanged(nameof(VolumeIntervalMax));

                // AllDateTimes is derived from the series and rebuilt on each read, so it is
                // announced along with them.
                OnPropertyChanged(nameof(AllDateTimes));
                OnPropertyChanged(nameof(DataSeries));
            }
        }

        /// <summary>
        /// Used for DateTime Axis
        /// returns all date/time values from all measurements
        /// </summary>
        public ObservableCollection<DateTime> AllDateTimes
        {
            // Concatenates the dates of every series in series order, keeping duplicates and
            // without sorting: two series of three points each yield six entries even when they
            // share timestamps. A new collection is built on each read.
            get
            {
                ObservableCollection<DateTime> value = new ObservableCollection<DateTime>();
                
                foreach (DataSerie datasaeri in DataSeries)
                {
                    value.AddRange(from valsaeri in datasaeri.SerieCollection select valsaeri.Date);
                }

                return value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created once in the constructor; InitializeCombinedLegend refills its Channels in place
        /// instead of replacing it.
        /// </summary>
        public ChartLegend CombinedLegend
        {
            get {  return _combinedLegend; }
            set
            {
                if (Equals(_combinedLegend, value)) return;
                _combinedLegend = value;
                OnPropertyChanged(nameof(CombinedLegend));
            }
        }

        /// <summary>
        /// Only toggles and announces the flag; the legend synchronisation below runs whether it is
        /// set or not.
        /// </summary>
        public bool CombinedLegendActive
        {
            get { return _combinedLegendActive; }
            set
            {
                if (_combinedLegendActive == value) return;
                _combinedLegendActive = value;
                OnPropertyChanged(nameof(CombinedLegendActive));
            }
        }

        public bool IsCustomizing
        {
            get
            {
                return _isCustomizing;
            }
            set
            {
                // An equal value returns before any notification. The CustomizeCommand
                // announcement below makes bindings read a getter that builds a new RelayCommand
                // each time.
                if (_isCustomizing == value) return;
                _isCustomizing = value;

                // update customize command
                OnPropertyChanged(nameof(CustomizeCommand));
                OnPropertyChanged(nameof(IsCustomizing));
            }
        }

        public bool IsCustomizingGraph
        {
            get { return _isCustomizingGraph; }
            set
            {
                if (_isCustomizingGraph == value) return;
                _isCustomizingGraph = value;
                OnPropertyChanged(nameof(IsCustomizingGraph));
            }
        }


        private ObservableCollection<DirectAction> _directActions;
        /// <summary>
        /// Assigned once by InitializeDirectActions from the constructor.
        /// </summary>
        public ObservableCollection<DirectAction> DirectActions
        {
            get { return _directActions; }
            set
            {
                if (Equals(_directActions, value)) return;
                _directActions = value;
                OnPropertyChanged(nameof(DirectActions));
            }
        }

        #endregion

        #region ViewMembers

        public string Title => Resources.Title_Visualize;

        /// <summary>
        /// Marks this view as graph-based for the navigation layer.
        /// </summary>
        public ViewModelType ViewModelType => ViewModelType.GraphBased;

        #endregion

        #region Commands

        /// <summary>
        /// Each command property builds a new RelayCommand per read; a binding keeps whichever
        /// instance it last read.
        /// </summary>
        public ICommand CreateSnippetAndNavigateCommand => new RelayCommand<string>(CreateSnippetAndNavigate);

        public ICommand CreateSnippetCommand => new RelayCommand<string>(CreateSnippet);

        public ICommand CustomizeCommand => new RelayCommand(Customize);

        /// <summary>
        /// Takes the series to customise as its command parameter from the view.
        /// </summary>
        public ICommand CustomizeChannelCommand => new RelayCommand<DataSerie>(CustomizeChannel);

        #endregion

        #region Fields Properties

        /// <summary>
        /// Backing field for the channel shown in the settings view; this class only stores it.
        /// </summary>
        private string _settingsSelectedChannel;

        /// <summary>
        /// Produces the names of the selected data records in the window 
        /// for each unit type,  which displays the data records
        /// </summary>
        public IEnumerable<string> SelectedRecordNames => SelectedRecords.Select(x => x.Header.RecordId);

        /// <summary>
        /// Current channel displayed in the is seletecd in the settings view
        /// </summary>
        public string SettingsSelectedChannel
        {
            get { return _settingsSelectedChannel; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so only a real
                // text change notifies.
                if (string.Equals(_settingsSelectedChannel, value)) return;
                _settingsSelectedChannel = value;
                OnPropertyChanged(nameof(SettingsSelectedChannel));
            }
        }

        private DataSerie _selectedGraphSetting;
        /// <summary>
        /// Current selected graph
        /// </summary>
        public DataSerie SelectedGraphSetting
        {
            get { return _selectedGraphSetting; }
            set
            {
                // Reference comparison: the same series object assigned again is ignored.
                // IsGraphSettingSelected is announced first because it is derived from this value.
                if (Equals(_selectedGraphSetting, value)) return;

                _selectedGraphSetting = value;
                OnPropertyChanged(nameof(IsGraphSettingSelected));
                OnPropertyChanged(nameof(SelectedGraphSetting));
            }

        }

        /// <summary>
        /// If the channel settings ui is open (customize graph)
        /// </summary>
        public bool IsGraphSettingSelected  => SelectedGraphSetting != null;
        #endregion

        #region Command implementations

        /// <summary>
        /// Flips IsCustomizing only; IsCustomizingGraph and the selected series stay as they were.
        /// </summary>
        private void Customize()
        {
            IsCustomizing = !IsCustomizing;
        }

        /// <summary>
        /// Selects the series passed by the view and opens both panels. A null parameter clears the
        /// selection, making IsGraphSettingSelected false, while both flags are still set.
        /// </summary>
        private void CustomizeChannel(DataSerie dataSerie)
        {
            SelectedGraphSetting = dataSerie;

            IsCustomizing = true;
            IsCustomizingGraph = true;
        }

        /// <summary>
        /// Initiates a redraw of all graphs by reselecting the series
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">property changed event arguments</param>
        private void UpdateGraph(object sender, PropertyChangedEventArgs e)
        {
            // remember current selected graph setting
            var selectedGraphSetting = SelectedGraphSetting ?? DataSeries.FirstOrDefault();

            // for ui update:
            // create new ObservableCollection because Xaml DataSeriesChart does only accept data dynamically this way
            ChartSerieCollection newSeries = new ChartSerieCollection(DataSeries);
            // The copy above is taken before this Clear, so newSeries stays intact; it holds the
            // same DataSerie objects, because the ObservableCollection constructor copies element
            // references. Clear raises a reset on the old shared instance.
            DataSeries.Clear();
            // The new instance passes the setter's equality check, so the series, every derived
            // axis value and the dates are announced.
            DataSeries = newSeries;


            // select again selected graph setting, not copy of it, because the graphsetting in the collection changed
            if (selectedGraphSetting != null)
            {
                // The series is matched by channel name and record id; when nothing matches, the
                // selection becomes null. When nothing was selected before, the first series was
                // remembered above, so a redraw with any series present leaves one selected.
                SelectedGraphSetting = DataSeries.FirstOrDefault(x => x.ChannelName == selectedGraphSetting.ChannelName && x.RecordId == selectedGraphSetting.RecordId);
            }
        }

        /// <summary>
        /// Uses the command parameter as the navigation target unchanged.
        /// </summary>
        private void CreateSnippetAndNavigate(string param)
        {
            _navigationService.NavigateTo(param);
        }

        private void CreateSnippet(string param)
        {
        }

        /// <summary>
        /// Replaced only through the setter; SelectionChanged refills it in place.
        /// </summary>
        private ObservableCollection<Models.DataRecord.DataRecord> _selectedRecords;

        /// <summary>
        ///  Currently selected data records
        /// </summary>
        public ObservableCollection<Models.DataRecord.DataRecord> SelectedRecords
        {
            get { return _selectedRecords; }
            set
            {
                // Assigning a new collection also announces SelectedRecordNames, a lazy projection
                // of each record's header id over whichever collection is current.
                if (Equals(_selectedRecords, value)) return;

                _selectedRecords = value;
                OnPropertyChanged(nameof(SelectedRecordNames));
                OnPropertyChanged(nameof(SelectedRecords));
            }
        }

        /// <summary>
        /// DataSeries initialization
        /// </summary>
        public void NavigatedTo()
        {
            // visualize was navigated to through export, convert or organize
            if (_navigationService.Parameter != null)
            {
                // A parameter means that a single record is shown: the whole selection is dropped
                // before the record named by the parameter is read and added.
                SelectedDataRecords.Instance.DeselectAll();

                // The parameter must be a string; any other non-null type throws
                // InvalidCastException here.
                var parameter = (string)_navigationService.Parameter;
                var dataRecord = _fileService.ReadRecord(parameter);

                SelectedDataRecords.Instance.AddItem(dataRecord);
            }
            // visualize was navigated to trough main window, 
            // to initialize graphs call UpdateGraph
            else
            {
                // Without a parameter the current selection is kept and the series are redrawn;
                // UpdateGraph does not read either argument, so nulls are accepted.
                UpdateGraph(null,null);
            }
        }

        public void NavigatedFrom()
        {
            // Stores the current chart settings in the singleton when the view is left.
            SelectedDataRecords.Instance.CurrentChartSettings = ChartSettings;
        }

        #endregion


        #region Utilities

        private void UpdateChannelDefinitions()
        {
            // Get Channel Infos from settings and validate them, if missing then create new.
            // Finally store channel infos again in settings.

            var channelDefintions = Properties.Settings.Default.ChannelDefinitions;
            // A missing setting yields the full default channel list, and an existing one is
            // passed through validation; either result is written back and exposed.
            if (channelDefintions == null)
            {
                channelDefintions = ChannelInfo.GetChannels().ToList();
            }
            else
            {
                channelDefintions = ChannelInfo.GetValidatedChannels(channelDefintions.ToArray()).ToList();
            }
            // Updates Settings.Default in memory; this method does not call Save.
            Settings.Default.ChannelDefinitions = channelDefintions;
                
            ChannelDefinitions = channelDefintions;
        }


        /// <summary>
        /// Defines the direct actions necessary to create snippets
        /// </summary>
        private void InitializeDirectActions()
        {
            // Three actions: a plain snippet command, and two that share the navigating command
            // but carry a different view type, Export or Convert.
            var directActions = new ObservableCollection<DirectAction>();

            directActions.Add(new DirectAction(CreateSnippetCommand, "Create Snippet"));
            directActions.Add(new DirectAction(CreateSnippetAndNavigateCommand, ViewTypes.Export, "Create Snippet and Export"));
            directActions.Add(new DirectAction(CreateSnippetAndNavigateCommand, ViewTypes.Convert, "Create Snippet and Convert"));

            DirectActions = directActions;
        }

        private void InitializeCombinedLegend()
        {
            // Rebuilt from scratch on each call, from whatever series the singleton currently
            // holds.
            CombinedLegend.Channels.Clear();
                        
            foreach (var serie in DataSeries)
            {
                // legend for all measurements overview might not have all channel names that are in actual displayed records
                // so add new channel names to it
                if (CombinedLegend.Channels.All(channel => channel.ChannelName != serie.ChannelName))
                {
                    // One entry per distinct channel name: series (p1, record A), (p1, record B)
                    // and (t1, record A) produce the entries p1 and t1. This uniqueness lets
                    // DetailLegendChanged use SingleOrDefault without it throwing.
                    var legendChannel = new LegendChannel(serie.ChannelName);
                    // Any property change on this entry is pushed to the visibility of every
                    // series with that channel name.
                    legendChannel.PropertyChanged += CombinedLegendChanged;
                    CombinedLegend.Channels.Add(legendChannel);
                }

                // update legends if graph setting got changed; removed first, so a setting kept
                // across selections gets the handler once
                serie.Setting.PropertyChanged -= DetailLegendChanged;
                serie.Setting.PropertyChanged += DetailLegendChanged;
            }
        }

        /// <summary>
        /// Updates the graph settings visibility if the legend got changed
        /// </summary>
        private void CombinedLegendChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Ignores senders that are not legend entries. For an entry, any property change, not
            // only IsActive, copies IsActive to every series with the same channel name.
            if (!(sender is LegendChannel))
            {
                return;
            }

            var legendChannel = (LegendChannel)sender;
            foreach (var serie in DataSeries)
            {
                // Writing only where the flag differs skips settings that are already in the right
                // state, along with any change event a write would raise there.
                if (serie.ChannelName == legendChannel.ChannelName
                    && serie.Setting.IsVisible != legendChannel.IsActive)
                {
                    // Example, assuming a write raises the setting's change event: turning p1 off
                    // while both p1 series are visible hides the first series, leaving the channel
                    // mixed, so DetailLegendChanged leaves the entry alone. Hiding the second
                    // makes all p1 series hidden, so IsActive is set to false, which it already
                    // is.
                    serie.Setting.IsVisible = legendChannel.IsActive;
                }
            }
        }        

        /// <summary>
        /// Updates the legend visibility if the graph settings got changed
        /// </summary>
        private void DetailLegendChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Runs on any property change of a series setting. The entry follows only a unanimous
            // state: if every series with this channel name is visible it becomes active, if every
            // one is hidden it becomes inactive, and a mix leaves it as it is.
            if (!(sender is GraphSettings))
            {
                return;
            }

            var setting = (GraphSettings)sender;
            // Example: p1 in records A and B, with A visible and B hidden: neither check holds, so
            // the entry keeps its last state.
            var allSeriesVisible = DataSeries.Where(x => x.ChannelName == setting.ChannelName).All(channel => channel.Setting.IsVisible);
            var allSeriesInvisible = DataSeries.Where(x => x.ChannelName == setting.ChannelName).All(channel => !channel.Setting.IsVisible);
            // When no series has this channel name, both checks are true, because All is true on
            // an empty sequence, and the entry takes the sender's flag.
            if (allSeriesVisible || allSeriesInvisible)
            {
                // A name with no legend entry yields null and is skipped.
                var legendChannel = CombinedLegend.Channels.SingleOrDefault(x => x.ChannelName == setting.ChannelName);
                if (legendChannel != null)
                {
                    legendChannel.IsActive = setting.IsVisible;
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name defaults to the calling member through CallerMemberName; with no subscribers
        /// the call does nothing.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
