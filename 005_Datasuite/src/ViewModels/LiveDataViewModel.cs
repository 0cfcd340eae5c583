/*
 * Drives a live-measurement screen for the selected device. A record header is built from the
 * device's channel types, one DataSerie is created per header channel, and each reading from the
 * live measurement service is converted to the series' current unit and appended to its series.
 * For each unit type the code keeps a running minimum and maximum, which set the chart axis bounds
 * and tick spacing. Starting a recording resets those bounds, builds the header and then the
 * series, and starts the service; a record name starting with the debug import prefix instead
 * replays a stored record. Stopping goes through a confirmation dialog, and when the service has a
 * save file the new record is announced and can be opened. The flag _newDataSeries links series
 * creation to the first reading that follows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Datasuite.Annotations;
using Datasuite.Models;
using Datasuite.Models.ChartSettings;
using Datasuite.Models.DataRecord;
using Datasuite.Models.Legend;
using Datasuite.Models.Visualize;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Services.LiveData;
using Datasuite.Services.NotificationService;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Views.Dialogs;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Jot;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Entities.Units;
using MaterialDesignThemes.Wpf;
using NLog;

namespace Datasuite.ViewModels
{
    /// <summary>
    /// Implements IViewModel so navigation can call NavigatedTo and NavigatedFrom, and
    /// INotifyPropertyChanged so WPF bindings pick up every derived value raised below.
    /// </summary>
    public class LiveDataViewModel : INotifyPropertyChanged, IViewModel
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IViewNavigationService _navigationService;
        private readonly ILiveMeasurementService _liveMeasurement;
        private readonly IChannelProvider _channelProvider;
        private readonly IMeasurementFileService _fileService;
        private readonly INotificationService _notificationService;
        private readonly IChannelNameService _channelNameService;
        /// <summary>
        /// Running extremes of the converted readings for each unit type since the last start. Null
        /// means no reading has been seen yet; in that case the interval properties fall back to a
        /// count of 10 and to one decimal step.
        /// </summary>
        private double? _pressureMinValue;
        private double? _pressureMaxValue;
        private double? _temperatureMinValue;
        private double? _temperatureMaxValue;
        private double? _lengthMinValue;
        private double? _lengthMaxValue;
        private double? _conductivityMinValue;
        private double? _conductivityMaxValue;
        private double? _voltageMinValue;
        private double? _voltageMaxValue;
        /// <summary>
        /// Set by GenerateDataSeries and cleared by ReceivedData after it has swapped DataSeries
        /// for a fresh collection instance, so the swap happens once per series rebuild.
        /// </summary>
        private bool _newDataSeries;
        /// <summary>
        /// Index-aligned with the values of each Measurements: series i receives Values[i]. The
        /// order comes from the header's MeasurementDefinitionsInBody.
        /// </summary>
        private ObservableCollection<DataSerie> _dataSeries;
        private ChannelInfo[] _channelInfos;
        private ChartSettings _chartSettings;
        /// <summary>
        /// Holds the validated channel definitions, which are also written back to the settings by
        /// UpdateChannelDefinitions.
        /// </summary>
        private List<ChannelInfo> _channelDefinitions;
        private ChartLegend _legend;
        private List<string> _channels;
        private List<UnitType> _unitTypes;
        private string _recordName;
        private LiveDataSettings _liveDataSettings;
        /// <summary>
        /// While recording, ticks every 100 ms only to raise RecordingTimer so the bound stopwatch
        /// display refreshes. StartStopRecord enables it and StopRecording disables it.
        /// </summary>
        private readonly DispatcherTimer _updateStopwatchTimer;
        /// <summary>
        /// Converts measurement timestamps into the time zone named in the settings before they are
        /// added to a series.
        /// </summary>
        private readonly DateTimeHelper _dateTimeHelper;
        #endregion

        #region constructors

        /// <summary>
        /// Order matters here. Legend must exist before UpdateLegend clears it, ChartSettings must
        /// exist before its axes are subscribed, and the settings tracker is applied before the
        /// interval defaults are checked, so the checked values are the restored ones.
        /// </summary>
        public LiveDataViewModel(IViewNavigationService navigationService,
            ILiveMeasurementService liveMeasurement, IChannelProvider channelProvider,
            IMeasurementFileService fileService,
            INotificationService notificationService, IChannelNameService channelNameService)
        {
            _navigationService = navigationService;
            _liveMeasurement = liveMeasurement;
            _channelProvider = channelProvider;
            _fileService = fileService;
            _notificationService = notificationService;
            _channelNameService = channelNameService;

            // UpdateLegend calls Clear on Legend.Channels, so the legend is created first.
            Legend = new ChartLegend();
            UpdateLegend();
            DataSeries = new ObservableCollection<DataSerie>();

            // The interval-count getters read ChartSettings axes without a null check, so
            // ChartSettings is assigned before any handler can raise those properties.
            ChartSettings = new ChartSettings();
            LiveDataSettings = new LiveDataSettings();
            StateTracker stateTracker = new StateTracker();
            _dateTimeHelper = new DateTimeHelper(Settings.Default.IanaTimeZoneName);

            // Jot applies any stored MeasureInterval and MeasureIntervalUnit to LiveDataSettings
            // now, and saves them again each time the object raises PropertyChanged.
            stateTracker.Configure(LiveDataSettings).IdentifyAs(Globals.StateTrackerLiveDataSettings, NamingScheme.TypeNameAndKey)
                .AddProperties<LiveDataSettings>(x => x.MeasureInterval, x => x.MeasureIntervalUnit).RegisterPersistTrigger("PropertyChanged").Apply();

            // A non-positive or missing restored interval is replaced with 1 "seconds".
            // ConvertToMillis turns this into a millisecond count only when the unit string equals
            // one of the Globals unit names it compares against.
            if (LiveDataSettings.MeasureInterval <= 0 || LiveDataSettings.MeasureIntervalUnit == null)
            {
                LiveDataSettings.MeasureInterval = 1;
                LiveDataSettings.MeasureIntervalUnit = "seconds";
            }

            // A device change can stop a running recording and rebuild the header and series; see
            // NewDeviceSelected.
            ConnectedDevices.Instance.SelectedDeviceChanged += NewDeviceSelected;
            // Readings can arrive off the UI thread, which is why ReceivedData marshals its work
            // through the dispatcher.
            _liveMeasurement.DataReceived += ReceivedData;
            _updateStopwatchTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 100)
            };
            // RecordingTimer returns the same Stopwatch each time, so this notification is what
            // makes bindings read the elapsed time again.
            _updateStopwatchTimer.Tick += (sender, e) => OnPropertyChanged("RecordingTimer");
            GenerateRecordName();
            UpdateChannelDefinitions();
            // When the user edits an axis minimum, maximum or zoom, the matching tick interval has
            // to be recomputed, so each axis change re-raises that unit's interval.
            ChartSettings.PressureAxis.PropertyChanged += (sender, args) => OnPropertyChanged("PressureInterval");
            ChartSettings.TemperatureAxis.PropertyChanged += (sender, args) => OnPropertyChanged("TemperatureInterval");
            ChartSettings.LengthAxis.PropertyChanged += (sender, args) => OnPropertyChanged("LengthInterval");
            ChartSettings.ConductivityAxis.PropertyChanged += (sender, args) => OnPropertyChanged("ConductivityInterval");
            ChartSettings.VoltageAxis.PropertyChanged += (sender, args) => OnPropertyChanged("VoltageInterval");
        }

        #endregion

        #region properties

        /// <summary>
        /// Pressure Min Value
        /// </summary>
        public double? PressureMinValue
        {
            get => _pressureMinValue;
            set
            {
                // Equal values, null included, return early so no notifications fire. Otherwise
                // the min bound, count and interval are raised, because they are computed from
                // this field.
                if (Nullable.Equals(_pressureMinValue, value))
                    return;
                _pressureMinValue = value;
                OnPropertyChanged(nameof(PressureIntervalMin));
                OnPropertyChanged(nameof(PressureIntervalCount));
                OnPropertyChanged(nameof(PressureInterval));
                OnPropertyChanged(nameof(PressureMinValue));
            }
        }

        /// <summary>
        /// Pressure Max Value
        /// </summary>
        public double? PressureMaxValue
        {
            get => _pressureMaxValue;
            set
            {
                // Same pattern as PressureMinValue, but for the upper bound; it raises IntervalMax
                // instead of IntervalMin.
                if (Nullable.Equals(_pressureMaxValue, value))
                    return;
                _pressureMaxValue = value;
                OnPropertyChanged(nameof(PressureIntervalMax));
                OnPropertyChanged(nameof(PressureIntervalCount));
                OnPropertyChanged(nameof(PressureInterval));
                OnPropertyChanged(nameof(PressureMaxValue));
            }
        }

        /// <summary>
        /// Temperature Min Value
        /// </summary>
        public double? TemperatureMinValue
        {
            get => _temperatureMinValue;
            set
            {
                // Same change check and dependent notifications as the pressure bounds, for
                // temperature.
                if (Nullable.Equals(_temperatureMinValue, value))
                    return;
                _temperatureMinValue = value;
                OnPropertyChanged(nameof(TemperatureIntervalMin));
                OnPropertyChanged(nameof(TemperatureIntervalCount));
                OnPropertyChanged(nameof(TemperatureInterval));
                OnPropertyChanged(nameof(TemperatureMinValue));
            }
        }

        /// <summary>
        /// Temperature Max Value
        /// </summary>
        public double? TemperatureMaxValue
        {
            get => _temperatureMaxValue;
            set
            {
                // Upper temperature bound; it notifies the max, count and interval properties that
                // read it.
                if (Nullable.Equals(_temperatureMaxValue, value))
                    return;
                _temperatureMaxValue = value;
                OnPropertyChanged(nameof(TemperatureIntervalMax));
                OnPropertyChanged(nameof(TemperatureIntervalCount));
                OnPropertyChanged(nameof(TemperatureInterval));
                OnPropertyChanged(nameof(TemperatureMaxValue));
            }
        }

        /// <summary>
        /// Length Min Value
        /// </summary>
        public double? LengthMinValue
        {
            get => _lengthMinValue;
            set
            {
                // Lower length bound; an unchanged value raises nothing.
                if (Nullable.Equals(_lengthMinValue, value))
                    return;
                _lengthMinValue = value;
                OnPropertyChanged(nameof(LengthIntervalMin));
                OnPropertyChanged(nameof(LengthIntervalCount));
                OnPropertyChanged(nameof(LengthInterval));
                OnPropertyChanged(nameof(LengthMinValue));
            }
        }

        /// <summary>
        /// Length Max Value
        /// </summary>
        public double? LengthMaxValue
        {
            get => _lengthMaxValue;
            set
            {
                // Upper length bound; it notifies the properties derived from it.
                if (Nullable.Equals(_lengthMaxValue, value))
                    return;
                _lengthMaxValue = value;
                OnPropertyChanged(nameof(LengthIntervalMax));
                OnPropertyChanged(nameof(LengthIntervalCount));
                OnPropertyChanged(nameof(LengthInterval));
                OnPropertyChanged(nameof(LengthMaxValue));
            }
        }

        /// <summary>
        /// Conductivity Min Value
        /// </summary>
        public double? ConductivityMinValue
        {
            get => _conductivityMinValue;
            set
            {
                // Lower conductivity bound, with the same early return and notifications as the
                // other units.
                if (Nullable.Equals(_conductivityMinValue, value))
                    return;
                _conductivityMinValue = value;
                OnPropertyChanged(nameof(ConductivityIntervalMin));
                OnPropertyChanged(nameof(ConductivityIntervalCount));
                OnPropertyChanged(nameof(ConductivityInterval));
                OnPropertyChanged(nameof(ConductivityMinValue));
            }
        }

        /// <summary>
        /// Conductivity Max Value
        /// </summary>
        public double? ConductivityMaxValue
        {
            get => _conductivityMaxValue;
            set
            {
                // Upper conductivity bound.
                if (Nullable.Equals(_conductivityMaxValue, value))
                    return;
                _conductivityMaxValue = value;
                OnPropertyChanged(nameof(ConductivityIntervalMax));
                OnPropertyChanged(nameof(ConductivityIntervalCount));
                OnPropertyChanged(nameof(ConductivityInterval));
                OnPropertyChanged(nameof(ConductivityMaxValue));
            }
        }

        /// <summary>
        /// Voltage Min Value
        /// </summary>
        public double? VoltageMinValue
        {
            get => _voltageMinValue;
            set
            {
                // Lower voltage bound.
                if (Nullable.Equals(_voltageMinValue, value))
                    return;
                _voltageMinValue = value;
                OnPropertyChanged(nameof(VoltageIntervalMin));
                OnPropertyChanged(nameof(VoltageIntervalCount));
                OnPropertyChanged(nameof(VoltageInterval));
                OnPropertyChanged(nameof(VoltageMinValue));
            }
        }

        /// <summary>
        /// Voltage Max Value
        /// </summary>
        public double? VoltageMaxValue
        {
            get => _voltageMaxValue;
            set
            {
                // Upper voltage bound.
                if (Nullable.Equals(_voltageMaxValue, value))
                    return;
                _voltageMaxValue = value;
                OnPropertyChanged(nameof(VoltageIntervalMax));
                OnPropertyChanged(nameof(VoltageIntervalCount));
                OnPropertyChanged(nameof(VoltageInterval));
                OnPropertyChanged(nameof(VoltageMaxValue));
            }
        }

        /// <summary>
        /// Pressure axis minimum value
        /// </summary>
        public double? PressureIntervalMin => ChartSettings?.PressureAxis?.Minimum ??
                                              (PressureMinValue - PressureMinDifference);

        /// <summary>
        /// Pressure axis maximum value
        /// </summary>
        public double? PressureIntervalMax => ChartSettings?.PressureAxis?.Maximum ??
                                              (PressureMaxValue + PressureMinDifference);

        /// <summary>
        /// Returns the step 10^-PressureDecimals when the zoomed span covers at most 15 steps, and
        /// null otherwise. The axis bounds come from the ChartSettings axis when it is set, or else
        /// from the observed min and max widened by one step. For example, with 2 decimals the step
        /// is 0.01, and readings from 3.20 to 3.30 give bounds 3.19 and 3.31. With zoom 1 the count
        /// is 0.12/0.01 = 12, so the result is 0.01; with 3.20 to 3.50 the count is 32, so the
        /// result is null. If either bound is null, the count falls back to 10 and the step is
        /// returned.
        /// </summary>
        public double? PressureInterval => PressureIntervalCount <= 15 ? PressureMinDifference : (double?)null;

        /// <summary>
        /// Calculates the required interval count for pressure
        /// </summary>
        private double PressureIntervalCount =>
            (((PressureIntervalMax - PressureIntervalMin) * ChartSettings.PressureAxis.ZoomFactor) /
             PressureMinDifference) ?? 10;

        /// <summary>
        /// given pressure decimals setting converted to double
        /// </summary>
        private double PressureMinDifference => 1 / Math.Pow(10, Settings.Default.PressureDecimals);


        /// <summary>
        /// Temperature axis minimum value
        /// </summary>
        public double? TemperatureIntervalMin => ChartSettings?.TemperatureAxis?.Minimum ??
                                                 (TemperatureMinValue - TemperatureMinDifference);

        /// <summary>
        /// Temperature axis maximum value
        /// </summary>
        public double? TemperatureIntervalMax => ChartSettings?.TemperatureAxis?.Maximum ??
                                                 (TemperatureMaxValue + TemperatureMinDifference);

        /// <summary>
        /// Same rule as PressureInterval, using TemperatureDecimals. With 1 decimal the step is
        /// 0.1, and a zoomed span of 2.0 gives 20 steps, so the result is null.
        /// </summary>
        public double? TemperatureInterval =>
            TemperatureIntervalCount <= 15 ? TemperatureMinDifference : (double?)null;

        /// <summary>
        /// Calculates the required interval count for Temperature
        /// </summary>
        private double TemperatureIntervalCount =>
            (((TemperatureIntervalMax - TemperatureIntervalMin) * ChartSettings.TemperatureAxis.ZoomFactor) /
             TemperatureMinDifference) ?? 10;

        /// <summary>
        /// given Temperature decimals setting converted to double
        /// </summary>
        private double TemperatureMinDifference => 1 / Math.Pow(10, Settings.Default.TemperatureDecimals);


        /// <summary>
        /// Length axis minimum value
        /// </summary>
        public double? LengthIntervalMin
        {
            get
            {
                // Falls back to the observed minimum less one length step when the axis has no
                // Minimum. The result stays null when no length reading has arrived and the axis
                // is unset.
                return ChartSettings?.LengthAxis.Minimum ?? (LengthMinValue - LengthMinDifference);
            }
        }

        /// <summary>
        /// Length axis maximum value
        /// </summary>
        public double? LengthIntervalMax => ChartSettings?.LengthAxis.Maximum ??
                                            (LengthMaxValue + LengthMinDifference);

        /// <summary>
        /// Same 15-step rule, using LengthDecimals and LengthAxis.ZoomFactor.
        /// </summary>
        public double? LengthInterval => LengthIntervalCount <= 15 ? LengthMinDifference : (double?)null;

        /// <summary>
        /// Calculates the required interval count for Length
        /// </summary>
        private double LengthIntervalCount =>
            (((LengthIntervalMax - LengthIntervalMin) * ChartSettings.LengthAxis.ZoomFactor) /
             LengthMinDifference) ?? 10;

        /// <summary>
        /// given Length decimals setting converted to double
        /// </summary>
        private double LengthMinDifference => 1 / Math.Pow(10, Settings.Default.LengthDecimals);

        /// <summary>
        /// Conductivity axis minimum value
        /// </summary>
        public double? ConductivityIntervalMin
        {
            get
            {
                // Uses the conductivity axis Minimum if set, or else the observed minimum less one
                // step of 10^-ConductivityDecimals.
                return ChartSettings?.ConductivityAxis.Minimum ?? (ConductivityMinValue - ConductivityMinDifference);
            }
        }

        /// <summary>
        /// Conductivity axis maximum value
        /// </summary>
        public double? ConductivityIntervalMax => ChartSettings?.ConductivityAxis.Maximum ??
                                                  (ConductivityMaxValue + ConductivityMinDifference);

        /// <summary>
        /// Same 15-step rule, using ConductivityDecimals.
        /// </summary>
        public double? ConductivityInterval =>
            ConductivityIntervalCount <= 15 ? ConductivityMinDifference : (double?)null;

        /// <summary>
        /// Calculates the required interval count for Conductivity
        /// </summary>
        private double ConductivityIntervalCount =>
            (((ConductivityIntervalMax - ConductivityIntervalMin) * ChartSettings.ConductivityAxis.ZoomFactor) /
             ConductivityMinDifference) ?? 10;

        /// <summary>
        /// given Conductivity decimals setting converted to double
        /// </summary>
        private double ConductivityMinDifference => 1 / Math.Pow(10, Settings.Default.ConductivityDecimals);

        /// <summary>
        /// Voltage axis minimum value
        /// </summary>
        public double? VoltageIntervalMin
        {
            get
            {
                // Uses the voltage axis Minimum if set, or else the observed minimum less one
                // voltage step.
                return ChartSettings?.VoltageAxis.Minimum ??
                       (VoltageMinValue - VoltageMinDifference);
            }
        }

        /// <summary>
        /// Voltage axis maximum value
        /// </summary>
        public double? VoltageIntervalMax => ChartSettings?.VoltageAxis.Maximum ??
                                             (VoltageMaxValue + VoltageMinDifference);

        /// <summary>
        /// Same 15-step rule, using VoltageDecimals. A null bound makes the count 10, so the step
        /// is returned.
        /// </summary>
        public double? VoltageInterval => VoltageIntervalCount <= 15 ? VoltageMinDifference : (double?)null;

        /// <summary>
        /// Calculates the required interval count for Voltage
        /// </summary>
        private double VoltageIntervalCount =>
            (((VoltageIntervalMax - VoltageIntervalMin) * ChartSettings.VoltageAxis.ZoomFactor) /
             VoltageMinDifference) ?? 10;

        /// <summary>
        /// given Voltage decimals setting converted to double
        /// </summary>
        private double VoltageMinDifference => 1 / Math.Pow(10, Settings.Default.VoltageDecimals);

        /// <summary>
        /// The setter compares references, so a notification requires assigning a different
        /// collection instance. ReceivedData and StartRecordingWithRecord copy the collection for
        /// this reason.
        /// </summary>
        public ObservableCollection<DataSerie> DataSeries
        {
            get => _dataSeries;
            set
            {
                if (Equals(_dataSeries, value)) return;
                _dataSeries = value;
                OnPropertyChanged();
            }
        }

        public ChannelInfo[] ChannelInfos
        {
            get => _channelInfos;
            set
            {
                if (Equals(_channelInfos, value)) return;
                _channelInfos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every axis bound, count and interval reads from ChartSettings, so replacing it raises
        /// all twenty of them before ChartSettings itself.
        /// </summary>
        public ChartSettings ChartSettings
        {
            get => _chartSettings;
            set
            {
                if (Equals(_chartSettings, value)) return;
                _chartSettings = value;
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
                OnPropertyChanged(nameof(VoltageIntervalMin));
                OnPropertyChanged(nameof(VoltageIntervalCount));
                OnPropertyChanged(nameof(VoltageInterval));
                OnPropertyChanged(nameof(VoltageIntervalMax));
                OnPropertyChanged(nameof(ChartSettings));
            }
        }

        public List<ChannelInfo> ChannelDefinitions
        {
            get => _channelDefinitions;
            set
            {
                if (Equals(_channelDefinitions, value)) return;
                _channelDefinitions = value;
                OnPropertyChanged();
            }
        }

        public ChartLegend Legend
        {
            get => _legend;
            set
            {
                if (Equals(_legend, value)) return;
                _legend = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The names of the selected device's non-default channel types, as set by UpdateLegend;
        /// null when no device or channel types are known.
        /// </summary>
        public List<string> Channels
        {
            get => _channels;
            set
            {
                if (Equals(_channels, value)) return;
                _channels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The unit type of each non-default channel, in the same order as Channels.
        /// </summary>
        public List<UnitType> UnitTypes
        {
            get => _unitTypes;
            set
            {
                if (Equals(_unitTypes, value)) return;
                _unitTypes = value;
                OnPropertyChanged();
            }
        }
        public string Title => Resources.Title_LiveData;
        public ViewModelType ViewModelType => ViewModelType.DeviceBased;
        /// <summary>
        /// Computed from the service state and not stored. After Start, Stop or Pause, callers must
        /// raise IsRecording and IsPaused themselves, as the methods below do.
        /// </summary>
        public bool IsRecording => _liveMeasurement.IsRunning || _liveMeasurement.IsPaused;
        public bool IsPaused => _liveMeasurement.IsPaused;

        public string RecordName
        {
            get => _recordName;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change.
                if (string.Equals(_recordName, value, StringComparison.Ordinal)) return;
                _recordName = value;
                OnPropertyChanged();
            }
        }

        public Stopwatch RecordingTimer => _liveMeasurement.RecordingTimer;

        /// <summary>
        /// Each read of these properties creates a new RelayCommand wrapping the same handler.
        /// </summary>
        public ICommand RecordButtonClicked => new RelayCommand(StartStopRecord);
        public ICommand PauseButtonClicked => new RelayCommand(Pause);

        /// <summary>
        /// holds LiveData settings
        /// </summary>
        public LiveDataSettings LiveDataSettings
        {
            get => _liveDataSettings;
            set
            {
                if (Equals(_liveDataSettings, value)) return;
                _liveDataSettings = value;
                // GetMeasureInterval is derived from these settings, so its name is raised as
                // well.
                OnPropertyChanged(nameof(GetMeasureInterval));
                OnPropertyChanged();
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Runs synchronously on the UI dispatcher, so the calling thread waits until the readings
        /// are applied. Values[index] is paired with DataSeries[index] by position.
        /// </summary>
        private void ReceivedData(object sender, Measurements measurements)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    for (var index = 0; index < DataSeries.Count; index++)
                    {
                        var i = index;
                        var dataSerie = DataSeries[i];
                        // A null reading stays null. Other readings are converted from the base
                        // unit to the unit currently selected for this series' type.
                        var convertedValue = measurements.Values[index] == null
                            ? (double?)null
                            : UnitInfo.BaseToCurrent(measurements.Values[index].Value, dataSerie.UnitType);
                        // The point is added before the bounds update, so the series always gets
                        // the reading even when the bounds are left unchanged.
                        dataSerie.AddDataPoint(
                            _dateTimeHelper.LocalizeDateTime(measurements.Time), convertedValue);

                        // The unit type chooses which pair of running bounds to update. Unknown is
                        // ignored. Any other unlisted type throws, which goes to the catch, so the
                        // remaining series of this measurement get no point.
                        switch (dataSerie.UnitType)
                        {
                            case UnitType.Pressure:
                                // Both bounds are checked on every value, so the first reading sets
                                // both and rising readings still leave the minimum set. A null
                                // reading leaves both bounds as they were.
                                if (PressureMaxValue == null || convertedValue > PressureMaxValue)
                                {
                                    PressureMaxValue = convertedValue;
                                    OnPropertyChanged(nameof(PressureIntervalMax));
                                    OnPropertyChanged(nameof(PressureInterval));
                                }
                                if (PressureMinValue == null || convertedValue < PressureMinValue)
                                {
                                    PressureMinValue = convertedValue;
                                    OnPropertyChanged(nameof(PressureIntervalMin));
                                    OnPropertyChanged(nameof(PressureInterval));
                                }

                                break;

                            case UnitType.Temperature:
                                // Same running-bound update as pressure, for temperature.
                                if (TemperatureMaxValue == null || convertedValue > TemperatureMaxValue)
                                {
                                    TemperatureMaxValue = convertedValue;
                                    OnPropertyChanged(nameof(TemperatureIntervalMax));
                                    OnPropertyChanged(nameof(TemperatureInterval));
                                }
                                if (TemperatureMinValue == null || convertedValue < TemperatureMinValue)
                                {
                                    TemperatureMinValue = convertedValue;
                                    OnPropertyChanged(nameof(TemperatureIntervalMin));
                                    OnPropertyChanged(nameof(TemperatureInterval));
                                }

                                break;

                            case UnitType.Length:
                                // Same running-bound update, for length.
                                if (LengthMaxValue == null || convertedValue > LengthMaxValue)
                                {
                                    LengthMaxValue = convertedValue;
                                    OnPropertyChanged(nameof(LengthIntervalMax));
                                    OnPropertyChanged(nameof(LengthInterval));
                                }
                                if (LengthMinValue == null || convertedValue < LengthMinValue)
                                {
                                    LengthMinValue = convertedValue;
                                    OnPropertyChanged(nameof(LengthIntervalMin));
                                    OnPropertyChanged(nameof(LengthInterval));
                                }

                                break;

                            case UnitType.Conductivity:
                                // Same running-bound update, for conductivity.
                                if (ConductivityMaxValue == null || convertedValue > ConductivityMaxValue)
                                {
                                    ConductivityMaxValue = convertedValue;
                                    OnPropertyChanged(nameof(ConductivityIntervalMax));
                                    OnPropertyChanged(nameof(ConductivityInterval));
                                }
                                if (ConductivityMinValue == null || convertedValue < ConductivityMinValue)
                                {
                                    ConductivityMinValue = convertedValue;
                                    OnPropertyChanged(nameof(ConductivityIntervalMin));
                                    OnPropertyChanged(nameof(ConductivityInterval));
                                }

                                break;

                            case UnitType.Voltage:
                                // Same running-bound update, for voltage.
                                if (VoltageMaxValue == null || convertedValue > VoltageMaxValue)
                                {
                                    VoltageMaxValue = convertedValue;
                                    OnPropertyChanged(nameof(VoltageIntervalMax));
                                    OnPropertyChanged(nameof(VoltageInterval));
                                }
                                if (VoltageMinValue == null || convertedValue < VoltageMinValue)
                                {
                                    VoltageMinValue = convertedValue;
                                    OnPropertyChanged(nameof(VoltageIntervalMin));
                                    OnPropertyChanged(nameof(VoltageInterval));
                                }

                                break;

                            case UnitType.Unknown:
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // The check runs inside the loop, so the swap happens after the first
                        // series of the first measurement. The copy holds the same DataSerie
                        // objects, so the later indices in this loop still line up.
                        if (_newDataSeries)
                        {
                            // if this is the first time data is received after new data series are generated,
                            // the observable collection is reinitialized to notify the set for new data series
                            var temp = new ObservableCollection<DataSerie>(DataSeries);
                            // The old instance is emptied, which raises a reset on it, before the
                            // property is pointed at the copy.
                            DataSeries.Clear();
                            DataSeries = temp;
                            _newDataSeries = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and not rethrown, so later DataReceived events are still
                    // processed.
                    Logger.Error(e, "Error when receiving data from live data.");
                }
            });
        }

        /// <summary>
        /// A recording in progress is stopped without the confirmation dialog. It still goes
        /// through StopRecording, so a saved file is announced.
        /// </summary>
        private void NewDeviceSelected(object sender, EventArgs e)
        {
            // Checked before the device tests so that a recording is stopped even when the new
            // selection is unsupported.
            if (IsRecording)
            {
                StopRecording();
                OnPropertyChanged(nameof(IsRecording));
                OnPropertyChanged(nameof(IsPaused));
            }

            // The header and series are built only for a supported device that has DeviceInfo and
            // is not a converter. For any other selection only the legend is refreshed.
            if (ConnectedDevices.Instance != null && ConnectedDevices.Instance.SelectedDevice != null &&
                ConnectedDevices.Instance.SelectedDevice.DeviceInfo != null &&
                !MitaTix.Shared.Entities.Device.DeviceTypes.IsConverter(
                    ConnectedDevices.Instance.SelectedDevice.DeviceInfo.DeviceType) &&
                ConnectedDevices.Instance.SelectedDevice.IsSupported)
            {
                // The series are rebuilt only when the header could be built, because
                // GenerateDataSeries reads _liveMeasurement.Record.
                if (GenerateDataRecordHeader())
                    GenerateDataSeries();
                UnitTypes = ConnectedDevices.Instance?.SelectedDevice?.DeviceInfo?.ChannelTypes
                    ?.Where(x => x != default).Select(x => ChannelInfo.GetUnitType((int)x)).ToList();
            }

            // The legend follows the selected device; its channels are changed on the UI thread.
            Application.Current.Dispatcher.Invoke(UpdateLegend);
        }

        /// <summary>
        /// Zero-valued (default) channel types are skipped throughout. With no device or no channel
        /// types, Channels and UnitTypes become null and the legend is left empty, because the
        /// null-conditional chain skips the ForEach.
        /// </summary>
        private void UpdateLegend()
        {
            Channels = ConnectedDevices.Instance?.SelectedDevice?.DeviceInfo?.ChannelTypes
                ?.Where(x => x != default).Select(x => x.ToString()).ToList();
            UnitTypes = ConnectedDevices.Instance?.SelectedDevice?.DeviceInfo?.ChannelTypes
                ?.Where(x => x != default).Select(x => ChannelInfo.GetUnitType((int)x)).ToList();
            Legend.Channels.Clear(); // clear channels to update if the set was empty/not generated, yet
            ConnectedDevices.Instance?.SelectedDevice?.DeviceInfo?.ChannelTypes
                ?.Where(x => x != default).Select(x => x.ToString()).ToList()
                .ForEach(channel => Legend.Channels.Add(new LegendChannel(channel)));
        }

        /// <summary>
        /// Builds the prefix followed by the local time as year.month.day and hour-minute-second.
        /// Hyphens are used in the time part, not colons.
        /// </summary>
        private void GenerateRecordName()
        {
            RecordName = string.Format("{0} {1:yyyy.MM.dd HH-mm-ss}",
                Globals.LiveDataRecordNamePrefix, DateTime.Now);
        }

        /// <summary>
        /// Only delegates to the service; the two notifications let bindings reread the service's
        /// state.
        /// </summary>
        private void Pause()
        {
            _liveMeasurement.Pause();
            OnPropertyChanged(nameof(IsPaused));
            OnPropertyChanged(nameof(IsRecording));
        }

        /// <summary>
        /// When recording, the method awaits the stop dialog, and StopDialogClosingEventHandler
        /// decides whether to stop. Because the notifications at the end run after the dialog
        /// closes, they reflect the outcome. Otherwise it resets every bound to null, clears the
        /// series and starts a new run.
        /// </summary>
        private async void StartStopRecord()
        {
            if (IsRecording)
            {
                var view = new StopRecordDialog();
                await DialogHost.Show(view, Globals.RootDialog, StopDialogClosingEventHandler);
            }
            else
            {
                // Null bounds make the first reading of each unit set both its minimum and
                // maximum, so extremes from the last run do not carry over.
                PressureMinValue = null;
                PressureMaxValue = null;
                TemperatureMinValue = null;
                TemperatureMaxValue = null;
                LengthMinValue = null;
                LengthMaxValue = null;
                ConductivityMinValue = null;
                ConductivityMaxValue = null;
                VoltageMinValue = null;
                VoltageMaxValue = null;

                ((ObservableCollection<DataSerie>)DataSeries).Clear();

                // The header must come first, because GenerateDataSeries builds one series per
                // channel in _liveMeasurement.Record. Without the device's channels nothing starts.
                if (!GenerateDataRecordHeader())
                    return;
                // Rebuilds DataSeries from the new header and sets _newDataSeries, so the first
                // reading swaps in a fresh collection.
                GenerateDataSeries();
                // A name with the debug import prefix replays a stored record instead of starting
                // a plain measurement.
                if (RecordName.StartsWith(Globals.DebugImport))
                {
                    StartRecordingWithRecord();
                }
                else
                {
                    // Starts with the user-chosen measure interval and a fixed save interval of
                    // 60000 ms, both converted by ConvertToMillis.
                    _liveMeasurement.Start(GetMeasureInterval, GetSaveInterval, RecordName);
                }

                // Enabled only after a successful start path; a failed header returns before this
                // point.
                _updateStopwatchTimer.IsEnabled = true;
            }

            OnPropertyChanged(nameof(IsRecording));
            OnPropertyChanged(nameof(IsPaused));
        }

        /// <summary>
        /// Expects RecordName in the form prefix:name and uses the text between the first and
        /// second colon as the stored record's name. DataSeries must already hold at least as many
        /// series as the record has value columns.
        /// </summary>
        private void StartRecordingWithRecord()
        {
            var recordName = RecordName.Split(':')[1];
            DataRecord record =
                _fileService.ReadRecord(recordName);

            // The column count is taken from the first body row. An empty body gives null, the
            // comparison is false, and no series is filled.
            for (var i = 0; i < record.Body.FirstOrDefault()?.Values.Length; i++)
            {
                // Select is lazy, but the ObservableCollection constructor below enumerates it
                // within the same iteration, so the captured i is still the current column.
                IEnumerable<DataPoint> measurePoints = record.Body.Select(x => new DataPoint(x.Time, x.Values[i]));
                DataSeries[i].SerieCollection = new ObservableCollection<DataPoint>(measurePoints);
            }

            // Assigns a copy so that the DataSeries setter, which compares references, raises its
            // change.
            ObservableCollection<DataSerie> temp = new ObservableCollection<DataSerie>(DataSeries);
            DataSeries.Clear();
            DataSeries = temp;
            // Each bound is recomputed from the stored points of the series with that unit type,
            // so the axes fit the replayed data before the service starts.
            PressureMinValue = DataSeries.Where(x => x.UnitType == UnitType.Pressure)
                .Min(y => y.SerieCollection.Select(z => z.Value).Min());
            PressureMaxValue = DataSeries.Where(x => x.UnitType == UnitType.Pressure)
                .Max(y => y.SerieCollection.Select(z => z.Value).Max());
            TemperatureMinValue = DataSeries.Where(x => x.UnitType == UnitType.Temperature)
                .Min(y => y.SerieCollection.Select(z => z.Value).Min());
            TemperatureMaxValue = DataSeries.Where(x => x.UnitType == UnitType.Temperature)
                .Max(y => y.SerieCollection.Select(z => z.Value).Max());
            LengthMinValue = DataSeries.Where(x => x.UnitType == UnitType.Length)
                .Min(y => y.SerieCollection.Select(z => z.Value).Min());
            LengthMaxValue = DataSeries.Where(x => x.UnitType == UnitType.Length)
                .Max(y => y.SerieCollection.Select(z => z.Value).Max());
            ConductivityMinValue = DataSeries.Where(x => x.UnitType == UnitType.Conductivity)
                .Min(y => y.SerieCollection.Select(z => z.Value).Min());
            ConductivityMaxValue = DataSeries.Where(x => x.UnitType == UnitType.Conductivity)
                .Max(y => y.SerieCollection.Select(z => z.Value).Max());
            VoltageMinValue = DataSeries.Where(x => x.UnitType == UnitType.Voltage)
                .Min(y => y.SerieCollection.Select(z => z.Value).Min());
            VoltageMaxValue = DataSeries.Where(x => x.UnitType == UnitType.Voltage)
                .Max(y => y.SerieCollection.Select(z => z.Value).Max());
            OnPropertyChanged(nameof(DataSeries));

            // This overload passes the loaded record to the service along with the same intervals
            // and name as a normal start.
            _liveMeasurement.Start(record, GetMeasureInterval, GetSaveInterval, RecordName);
        }

        /// <summary>
        /// Runs synchronously on the UI thread and does nothing when the application has no
        /// dispatcher. It creates one series per header channel, in MeasurementDefinitionsInBody
        /// order, and that order is the order used to index readings.
        /// </summary>
        private void GenerateDataSeries()
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var channelInfos = _channelNameService.GetChannelsWithNames(ConnectedDevices.Instance.SelectedDevice);
                    DataSeries = new ObservableCollection<DataSerie>();
                    for (var i = 0; i < _liveMeasurement.Record.AmountOfChannels; i++)
                    {
                        // Single throws when no channel info, or more than one, has the header's
                        // definition id. This method does not catch that exception.
                        ChannelInfo channel = channelInfos.Single(x =>
                            x.MeasurementDefinitionId == _liveMeasurement.Record.Header.MeasurementDefinitionsInBody[i]);
                        DataSerie dataSerie = new DataSerie(channel,
                            _liveMeasurement.Record.Header.RecordId,
                                                            _liveMeasurement.Record.Header.CustomAttributes?.RecordName);
                        ((ObservableCollection<DataSerie>)DataSeries).Add(dataSerie);
                    }

                    // Consumed and cleared by ReceivedData on the next reading.
                    _newDataSeries = true;
                    OnPropertyChanged(nameof(DataSeries));
                });
            }
        }

        private bool GenerateDataRecordHeader()
        {
            // Channel types are read from the device only when they are not known yet. Disposing
            // the CommunicationHandler ends the device communication even if the read throws.
            // Returns false when they could not be read, so no record is built.
            if (ConnectedDevices.Instance.SelectedDevice.DeviceInfo.ChannelTypes == null)
            {
                try
                {
                    using (new CommunicationHandler(ViewTypes.LiveData,
                        ConnectedDevices.Instance.SelectedDevice))
                    {
                        ConnectedDevices.Instance.SelectedDevice.DeviceInfo.ChannelTypes =
                            _channelProvider.ReadAvailableChannelsFromDevice(ConnectedDevices.Instance.SelectedDevice);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error while reading header data from device: " +
                                   $"Name: {ConnectedDevices.Instance.SelectedDevice.DeviceInfo.Name}, " +
                                   $"Id: {ConnectedDevices.Instance.SelectedDevice.Id }");
                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                }
            }

            // The body columns come from PhysicalChannelTypes without its default values, and the
            // record id is the current local time. Each successful call replaces
            // _liveMeasurement.Record.
            if (ConnectedDevices.Instance.SelectedDevice.DeviceInfo.ChannelTypes != null)
                _liveMeasurement.Record = new DataRecord
                {
                    Header = new DataRecordHeader
                    {
                        RecordId = DateTime.Now.ToString(Globals.RecordIdDatetimeFormat),

                        MeasurementDefinitionsInBody = ConnectedDevices.Instance.SelectedDevice.DeviceInfo.PhysicalChannelTypes
                            .Where(x => x != default).Select(x => (int)x).ToArray()
                    }
                };
            // True exactly when the channel types are known, whether they were already set or were
            // just read.
            return ConnectedDevices.Instance.SelectedDevice.DeviceInfo.ChannelTypes != null;
        }

        private void StopDialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs)
        {
            // Only a true dialog result stops; any other result leaves the recording running.
            if (!(bool)eventArgs.Parameter) return;
            StopRecording();
        }

        private void StopRecording()
        {
            // The refresh timer is turned off before the service stops, so the displayed stopwatch
            // freezes at the stop.
            _updateStopwatchTimer.IsEnabled = false;
            _liveMeasurement.Stop();
            // Only a run that produced a save file gets a new name, a clickable success toast and
            // a broadcast of the record under the new-record messenger token.
            if (_liveMeasurement.HasSaveFile)
            {
                GenerateRecordName();
                _notificationService.ShowClickSuccess(
                    Resources.Message_RecordSuccessfullySaved, Resources.Toast_ClickToShow, x => VisualizeRecord());
                Messenger.Default.Send(_liveMeasurement.Record, Globals.MessengerNewDataRecord);
            }
        }

        private void VisualizeRecord()
        {
            // Reads the record at click time, so it opens whatever record the service holds when
            // the toast is clicked.
            _navigationService.NavigateTo(ViewTypes.Visualize, _liveMeasurement.Record.Header.RecordId);
        }

        /// <summary>
        /// calculates the amount of millis to save the received data
        /// </summary>
        /// <returns>amount of millis</returns>
        private int GetSaveInterval =>
            ConvertToMillis(1, "minutes");

        /// <summary>
        /// calculates the amount of milliseconds to measure new data
        /// </summary>
        /// <returns>millisecond of time</returns>
        private int GetMeasureInterval => ConvertToMillis(LiveDataSettings.MeasureInterval,
            LiveDataSettings.MeasureIntervalUnit);

        /// <summary>
        /// Converts given interval based on sting given unit to millisecond
        /// </summary>
        /// <param name="interval">interval of time</param>
        /// <param name="unit">unit of given interval</param>
        /// <returns>millis of given interval based on given unit</returns>
        private static int ConvertToMillis(int interval, string unit)
        {
            // The interval goes only into the TimeSpan component whose Globals name equals unit,
            // so an unrecognised unit gives 0 ms. For example, 5 with Globals.Minutes gives 300000
            // and 1 with Globals.Seconds gives 1000.
            TimeSpan measureInterval = new TimeSpan(unit == Globals.Days ? interval : 0,
                unit == Globals.Hours ? interval : 0,
                unit == Globals.Minutes ? interval : 0,
                unit == Globals.Seconds ? interval : 0,
                unit == Globals.Milliseconds ? interval : 0);
            // A total above int.MaxValue ms, about 24.8 days, does not fit the int result.
            return (int)measureInterval.TotalMilliseconds;
        }

        /// <summary>
        /// Default channels are used when the settings hold none, and stored ones are validated.
        /// The result is written back to the settings and also exposed to bindings.
        /// </summary>
        private void UpdateChannelDefinitions()
        {
            var channelDefinitions = Settings.Default.ChannelDefinitions;
            if (channelDefinitions == null)
                channelDefinitions = ChannelInfo.GetChannels().ToList();
            else
            {
                channelDefinitions = ChannelInfo.GetValidatedChannels(channelDefinitions.ToArray()).ToList();
            }

            Settings.Default.ChannelDefinitions = channelDefinitions;
            ChannelDefinitions = channelDefinitions;
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With CallerMemberName, a call from a setter without an argument raises that
            // property's own name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region methods of wpf

        /// <summary>
        /// Gives the record a fresh time-stamped name each time the view is shown, replacing any
        /// name entered earlier.
        /// </summary>
        public void NavigatedTo()
        {
            GenerateRecordName();
        }

        /// <summary>
        /// Does nothing; the event subscriptions and any running recording stay as they are.
        /// </summary>
        public void NavigatedFrom()
        {
        }

        #endregion
    }
}
