/*
 * Backs the device configuration page by holding one tile model per configuration area of the
 * selected device and reloading them whenever the page is shown. NavigatedTo calls LoadTiles,
 * which rebuilds every tile through InitializeTiles, calls PrepareReload on each, and then starts
 * Load on a worker task. Load picks a tile set by the selected device type and loads those tiles
 * one after another inside a single CommunicationHandler scope. The start and stop commands act on
 * the start/stop tile and then reload the page the same way. Device selection changes arrive
 * through the ConnectedDevices singleton event, and the time zone comes from user settings or the
 * local system.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Datasuite.Annotations;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Views;
using Datasuite.Views.Dialogs;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MitaTix.Shared.DeviceCommunication.Calibration;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.Localization;
using MaterialDesignThemes.Wpf;
using NLog;

namespace Datasuite.ViewModels
{
    public class ProgramDeviceViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Converts UTC to the configured zone for the computer-time value handed to tiles that
        /// implement IUseComputerTime; it is rebuilt on each NavigatedTo so a changed setting takes
        /// effect.
        /// </summary>
        private DateTimeHelper _timeZone;

        private readonly IGeneralDeviceConfiguration _generalDeviceConfiguration;
        private readonly IRecordingConfiguration _recordingConfiguration;
        private readonly IEventRecordingConfiguration _eventRecordingConfiguration;
        private readonly IConductivityConfiguration _conductivityConfiguration;
        private readonly IDeviceCalibration _deviceCalibration;
        private readonly IReadRecordingStatusService _readRecordingStatus;
        private readonly IWaterConfiguration _waterConfiguration;
        private readonly IChannelNameService _channelNameService;
        private readonly IChannelProvider _channelProvider;        
        private readonly IViewNavigationService _navigationService;
        /// <summary>
        /// One logger per class; tile load failures and expert mode activation are written here.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private bool _expertModeActive;
        private bool _isSupportedDeviceSelected;
        private WaterConfigTileModel _waterConfigurationTile;
        private DeviceInfoConfigTileModel _deviceInfoTile;
        private DeviceTimeConfigTileModel _deviceTimeTile;
        private GeneralRecordingConfigTileModel _generalRecordingTile;
        private IntervalRecordingConfigTileModel _intervalRecordingTile;
        private EventRecordingConfigTileModel _eventRecordingTile;
        private StartStopRecordingConfigTileModel _startStopRecordingTile;
        private ConductivityConfigTileModel _conductivityConfigTile;
        /// <summary>
        /// True only while a remote-transmission device type is loaded, since Load resets it to
        /// false before choosing a tile set.
        /// </summary>
        private bool _deviceInfoAlwaysEnabled;
        private DeviceCalibrationConfigTileModel _deviceCalibrationConfigTile;

        public ProgramDeviceViewModel(IViewNavigationService navigationService,
                                      IGeneralDeviceConfiguration generalDeviceConfiguration,
                                      IRecordingConfiguration recordingConfiguration,
                                      IEventRecordingConfiguration eventRecordingConfiguration,
                                      IConductivityConfiguration conductivityConfiguration,
                                      IDeviceCalibration deviceCalibration,
                                      IReadRecordingStatusService readRecordingStatus,
                                      IWaterConfiguration waterConfiguration,
                                      IChannelNameService channelNameService,
                                      IChannelProvider channelProvider)
        {
            _navigationService = navigationService;
            _generalDeviceConfiguration = generalDeviceConfiguration;
            _recordingConfiguration = recordingConfiguration;
            _eventRecordingConfiguration = eventRecordingConfiguration;
            _conductivityConfiguration = conductivityConfiguration;
            _deviceCalibration = deviceCalibration;
            _readRecordingStatus = readRecordingStatus;
            _waterConfiguration = waterConfiguration;
            _channelNameService = channelNameService;
            _channelProvider = channelProvider;

            // Subscribes to the shared selection event for the lifetime of this view model, so
            // IsSupportedDeviceSelected and SelectedDeviceType follow the selected device.
            ConnectedDevices.Instance.SelectedDeviceChanged += ConnectedDeviceChanged;
            // A null setting falls back to the local system's IANA zone name; NavigatedTo repeats
            // the same lookup.
            var ianaTimeZoneName = Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();
            _timeZone             = new DateTimeHelper(ianaTimeZoneName);

            // Both backing fields already start false, so these two assignments raise no
            // PropertyChanged.
            DeviceInfoAlwaysEnabled = false;
            ExpertModeActive = false;
        }        

        public string Title => Resources.Title_Configuration;

        public ViewModelType ViewModelType => ViewModelType.DeviceBased;

        public bool ExpertModeActive
        {
            get => _expertModeActive;
            set
            {
                if (_expertModeActive == value) return;
                _expertModeActive = value;
                OnPropertyChanged(nameof(ExpertModeActive));
            }
        }

        public bool IsSupportedDeviceSelected
        {
            get => _isSupportedDeviceSelected;
            set
            {
                if (_isSupportedDeviceSelected == value) return;
                _isSupportedDeviceSelected = value;
                OnPropertyChanged(nameof(IsSupportedDeviceSelected));
            }
        }

        public WaterConfigTileModel WaterConfigurationTile
        {
            get => _waterConfigurationTile;
            set
            {
                // Equals here means assigning the instance already held raises nothing; every
                // other setter of this kind follows the same pattern.
                if (Equals(_waterConfigurationTile, value)) return;
                _waterConfigurationTile = value;
                OnPropertyChanged(nameof(WaterConfigurationTile));
            }
        }

        public DeviceInfoConfigTileModel DeviceInfoTile
        {
            get => _deviceInfoTile;
            set
            {
                if (Equals(_deviceInfoTile, value)) return;
                _deviceInfoTile = value;
                OnPropertyChanged(nameof(DeviceInfoTile));
            }
        }

        public DeviceTimeConfigTileModel DeviceTimeTile
        {
            get => _deviceTimeTile;
            set
            {
                if (Equals(_deviceTimeTile, value)) return;
                _deviceTimeTile = value;
                OnPropertyChanged(nameof(DeviceTimeTile));
            }
        }

        public GeneralRecordingConfigTileModel GeneralRecordingTile
        {
            get => _generalRecordingTile;
            set
            {
                if (Equals(_generalRecordingTile, value)) return;
                _generalRecordingTile = value;
                OnPropertyChanged(nameof(GeneralRecordingTile));
            }
        }

        public IntervalRecordingConfigTileModel IntervalRecordingTile
        {
            get => _intervalRecordingTile;
            set
            {
                if (Equals(_intervalRecordingTile, value)) return;
                _intervalRecordingTile = value;
                OnPropertyChanged(nameof(IntervalRecordingTile));
            }
        }

        public EventRecordingConfigTileModel EventRecordingTile
        {
            get => _eventRecordingTile;
            set
            {
                if (Equals(_eventRecordingTile, value)) return;
                _eventRecordingTile = value;
                OnPropertyChanged(nameof(EventRecordingTile));
            }
        }
        
        /// <summary>
        /// The start and stop commands and the countdown text depend on this tile, so replacing it
        /// notifies all of them along with the tile itself.
        /// </summary>
        public StartStopRecordingConfigTileModel StartStopRecordingTile
        {
            get => _startStopRecordingTile;
            set
            {
                if (Equals(_startStopRecordingTile, value)) return;
                _startStopRecordingTile = value;
                OnPropertyChanged(nameof(StartRecordCommand));
                OnPropertyChanged(nameof(StopRecordCommand));
                OnPropertyChanged(nameof(WaitingForStartTimeString));
                OnPropertyChanged(nameof(StartStopRecordingTile));
            }
        }

        public ConductivityConfigTileModel ConductivityConfigTile
        {
            get => _conductivityConfigTile;
            set
            {
                if (Equals(_conductivityConfigTile, value)) return;
                _conductivityConfigTile = value;
                OnPropertyChanged(nameof(ConductivityConfigTile));
            }
        }

        public DeviceCalibrationConfigTileModel DeviceCalibrationConfigTile
        {
            get => _deviceCalibrationConfigTile;
            set
            {
                if (Equals(_deviceCalibrationConfigTile, value)) return;
                _deviceCalibrationConfigTile = value;
                OnPropertyChanged(nameof(DeviceCalibrationConfigTile));
            }
        }

        public bool DeviceInfoAlwaysEnabled
        {
            get => _deviceInfoAlwaysEnabled;
            set
            {
                if (_deviceInfoAlwaysEnabled == value) return;
                _deviceInfoAlwaysEnabled = value;
                OnPropertyChanged(nameof(DeviceInfoAlwaysEnabled));
            }
        }

        /// <summary>
        /// Falls back to the enum's default value when no device, device info or type is available;
        /// Load then takes whichever case matches that value, otherwise its default branch.
        /// </summary>
        public DeviceType SelectedDeviceType => ConnectedDevices.Instance?.SelectedDevice?.DeviceInfo?.DeviceType ?? default(DeviceType);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each get builds a new RelayCommand; the underlying method is static and holds no state.
        /// </summary>
        public ICommand NavigateToGsmSetupCommand => new RelayCommand(NavigateToGsmSetup);

        public ICommand ExportModeActivatedCommand => new RelayCommand(ExportModeActivated);

        /// <summary>
        /// The tile call runs inside a CommunicationHandler scope that is disposed before the
        /// config-written message is sent with the same value as its token. NavigatedTo then
        /// rebuilds and reloads every tile, so the page shows the device's state after the change;
        /// a null tile only skips the device call.
        /// </summary>
        public ICommand StartRecordCommand => new RelayCommand(() =>
        {
            using (new CommunicationHandler("StartRecord", null))
            {
                StartStopRecordingTile?.StartRecord();
            }
            Messenger.Default.Send(Globals.MessengerConfigWritten, Globals.MessengerConfigWritten);
            NavigatedTo();
        });

        /// <summary>
        /// Mirrors StartRecordCommand: stop inside a CommunicationHandler scope, broadcast the
        /// config-written message, then reload all tiles.
        /// </summary>
        public ICommand StopRecordCommand => new RelayCommand(() =>
        {
            using (new CommunicationHandler("StopRecord", null))
            {
                StartStopRecordingTile?.StopRecord();
            }
            Messenger.Default.Send(Globals.MessengerConfigWritten, Globals.MessengerConfigWritten);
            NavigatedTo();
        });

        /// <summary>
        /// Fills the localized template with the remaining time from the tile; with no tile or no
        /// value the placeholder gets an empty string.
        /// </summary>
        public string WaitingForStartTimeString => string.Format(Resources.Label_DeviceStartsRecordIn, TimeSpanToTextLabel(StartStopRecordingTile?.IntervalStartIn));

        /// <summary>
        /// Creates fresh tile instances bound to the currently selected device on every reload, so
        /// no tile keeps data from a previously selected device. Each tile gets a command that
        /// opens its detail view plus the services it reads from and writes to.
        /// </summary>
        private void InitializeTiles()
        {
            DeviceInfoTile = new DeviceInfoConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.DeviceInfoConfiguration)), ConnectedDevices.Instance.SelectedDevice, _generalDeviceConfiguration);
            WaterConfigurationTile = new WaterConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.WaterConfiguration)), ConnectedDevices.Instance.SelectedDevice, _waterConfiguration, _channelNameService, _channelProvider);
            DeviceTimeTile = new DeviceTimeConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.DeviceTimeConfiguration)), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration);
            GeneralRecordingTile = new GeneralRecordingConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.GeneralRecordingConfiguration)), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration);
            IntervalRecordingTile = new IntervalRecordingConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.IntervalRecordingConfiguration)), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration, _eventRecordingConfiguration);
            EventRecordingTile = new EventRecordingConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.EventRecordingConfiguration)), ConnectedDevices.Instance.SelectedDevice, _eventRecordingConfiguration);
            ConductivityConfigTile = new ConductivityConfigTileModel(new RelayCommand(() => _navigationService.NavigateTo(ViewTypes.ConductivityConfiguration)), ConnectedDevices.Instance.SelectedDevice, _conductivityConfiguration);
            DeviceCalibrationConfigTile = new DeviceCalibrationConfigTileModel(new RelayCommand(()=>  _navigationService.NavigateTo(ViewTypes.CalibrationConfiguration)), ConnectedDevices.Instance.SelectedDevice, _deviceCalibration, _channelProvider);
            
            StartStopRecordingTile = new StartStopRecordingConfigTileModel(new RelayCommand(() => { _navigationService.NavigateTo(ViewTypes.DeviceInfoConfiguration); }), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration, _readRecordingStatus);
            // Any property change on the start/stop tile is re-raised as a change of the tile and
            // of the countdown text, so bindings to WaitingForStartTimeString refresh while the
            // tile updates its time.
            StartStopRecordingTile.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(StartStopRecordingTile));
                OnPropertyChanged(nameof(WaitingForStartTimeString));
            };            
        }

        private void ConnectedDeviceChanged(object sender, EventArgs e)
        {
            // A null selection counts as unsupported, so this is false whenever no device is
            // selected.
            IsSupportedDeviceSelected = ConnectedDevices.Instance.SelectedDevice != null && ConnectedDevices.Instance.SelectedDevice.IsSupported;
            // SelectedDeviceType is computed from the singleton and has no setter, so its change
            // has to be announced here.
            OnPropertyChanged(nameof(SelectedDeviceType));
        }

        public void NavigatedTo()
        {
            // The tile load is started before the time zone is refreshed; the device-time tile
            // reads _timeZone only after its own Load has completed.
            LoadTiles();
            
            var ianaTimeZoneName = Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();
            _timeZone = new DateTimeHelper(ianaTimeZoneName);
        }

        /// <summary>
        /// Prepare runs synchronously on the caller's thread before Load is handed to a worker
        /// task, so every tile exists and is in its reload state before any loading begins.
        /// </summary>
        public async void LoadTiles()
        {
            Prepare();
            await Task.Factory.StartNew(Load);
        }

        private void Prepare()
        {
            // Must come first: the PrepareReload calls and Load dereference the tile properties
            // that InitializeTiles assigns.
            InitializeTiles();
            DeviceInfoTile.PrepareReload();
            WaterConfigurationTile.PrepareReload();
            DeviceTimeTile.PrepareReload();
            GeneralRecordingTile.PrepareReload();
            IntervalRecordingTile.PrepareReload();
            EventRecordingTile.PrepareReload();
            ConductivityConfigTile.PrepareReload();
            StartStopRecordingTile.PrepareReload();
            DeviceCalibrationConfigTile.PrepareReload();
        }

        private async Task Load()
        {
            DeviceInfoAlwaysEnabled = false;
            // The whole tile sequence shares one CommunicationHandler scope, which is disposed
            // once the chosen set has finished.
            using (new CommunicationHandler(ViewTypes.ProgramDevice, null))
            {
                switch (SelectedDeviceType)
                {
                    case DeviceType.GSM1:
                    case DeviceType.GSM2:
                    case DeviceType.GSM3:
                    case DeviceType.ARC1:
                    case DeviceType.ADT1:
                    case DeviceType.ADT1_cellular:
                    case DeviceType.ARC1_lora:
                        // For these types only the device info tile is loaded, and
                        // DeviceInfoAlwaysEnabled is set before that load starts; the other tiles
                        // stay as PrepareReload left them.
                        DeviceInfoAlwaysEnabled = true;
                        await LoadRemoteTransmissionConfigs();
                        break;
                    case DeviceType.DCX_CTD:
                        await LoadConductivityLoggerConfigs();
                        break;
                    // The listed logger types and the default branch take the same path, so an
                    // unlisted type also gets the basic tile set.
                    case DeviceType.DCX22:
                    case DeviceType.DCX18ECO:
                    case DeviceType.DCX22AA:
                    case DeviceType.Leo5:
                    case DeviceType.LeoRecord:
                        await LoadBasicLoggerConfigs();
                        break;
                    default:
                        await LoadBasicLoggerConfigs();
                        break;
                }
            }
        }

        /// <summary>
        /// Tiles load strictly one after another, each awaited before the next starts; the
        /// conductivity tile is not part of this set.
        /// </summary>
        private async Task LoadBasicLoggerConfigs()
        {
            await LoadTile(DeviceInfoTile);                                
            await LoadTile(DeviceTimeTile);                                
            await LoadTile(GeneralRecordingTile);
            await LoadTile(IntervalRecordingTile);
            await LoadTile(EventRecordingTile);                                
            await LoadTile(StartStopRecordingTile);
            await LoadTile(WaterConfigurationTile);
            await LoadTile(DeviceCalibrationConfigTile);
        }

        /// <summary>
        /// Same order as the basic set, with the conductivity tile inserted before calibration.
        /// </summary>
        private async Task LoadConductivityLoggerConfigs()
        {
            await LoadTile(DeviceInfoTile);
            await LoadTile(DeviceTimeTile);
            await LoadTile(GeneralRecordingTile);
            await LoadTile(IntervalRecordingTile);
            await LoadTile(EventRecordingTile);                                                
            await LoadTile(StartStopRecordingTile);            
            await LoadTile(WaterConfigurationTile);
            await LoadTile(ConductivityConfigTile);
            await LoadTile(DeviceCalibrationConfigTile);
        }

        private async Task LoadRemoteTransmissionConfigs()
        {
            await LoadTile(DeviceInfoTile);                                
        }

        /// <summary>
        /// Tiles implementing IUseComputerTime are routed to LoadDeviceTimeTile, which also pushes
        /// the current computer time. Any exception from a load is logged as a warning and
        /// swallowed, so one failing tile does not stop the tiles after it in the sequence.
        /// </summary>
        private async Task LoadTile(IConfigTileModel model)
        {
            if (model is IUseComputerTime)
            {
                await LoadDeviceTimeTile(model);
                return;
            }
            try
            {
                await model.Load();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "model could not load");
            }
        }

        /// <summary>
        /// The computer time is set only after Load succeeds: UtcNow is localized through _timeZone
        /// and handed to the tile. If Load throws, the update is skipped and the exception is
        /// logged.
        /// </summary>
        private async Task LoadDeviceTimeTile(IConfigTileModel model)
        {
            try
            {
                await model.Load();
                (model as IUseComputerTime)?.UpdateComputerTime(_timeZone.LocalizeDateTime(DateTime.UtcNow));
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "model could not load");
            }
        }

        public void NavigatedFrom()
        {            
        }

        /// <summary>
        /// Returns at once unless ExpertModeActive is already true; otherwise shows the
        /// confirmation dialog on the root dialog host, with ExportModeActivateDialogClosed as the
        /// closing handler.
        /// </summary>
        private async void ExportModeActivated()
        {
            if (ExpertModeActive == false)
                return;

            ConfirmableMessageDialog view = new ConfirmableMessageDialog
            {
                DataContext = new ConfirmableMessageDialogViewModel(
                                    Resources.Button_ActivateExpertMode,
                                    Resources.Label_ActiateExpertModeText,
                                    Resources.Button_ExpertModeCancel,
                                    Resources.Button_ExpertModeContinue)
            };
            await DialogHost.Show(view, Globals.RootDialog, ExportModeActivateDialogClosed);
        }

        private void ExportModeActivateDialogClosed(object sender, DialogClosingEventArgs eventArgs)
        {
            // The dialog parameter is cast directly to bool, so the dialog must close with a
            // boolean parameter. A true result clears ExpertModeActive; otherwise it stays set and
            // the activation is logged below.
            if ((bool)eventArgs.Parameter)
            {                
                ExpertModeActive = false;
            }

            if (ExpertModeActive)
                Logger.Info("Configuration expert mode activated");
        }

        /// <summary>
        /// Builds a text of the form " N unit" per component, with units from the resources,
        /// singular when the value is exactly 1 and plural otherwise. Days appear only when
        /// positive, while hours, minutes and seconds always appear. Example: 1 day, 2 h, 0 min, 5
        /// s gives " 1 " + Label_Day + " 2 " + Label_Hours + " 0 " + Label_Minutes + " 5 " +
        /// Label_Seconds. A negative span omits days and shows negative, plural components.
        /// </summary>
        private string TimeSpanToTextLabel(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return "";
            }

            var timeSpan = time.Value;
            var text = string.Empty;
            
            if (timeSpan.Days > 0)
            {
                text += $" {timeSpan.Days} ";
                text += timeSpan.Days == 1 ? Resources.Label_Day : Resources.Label_Days;
            }

            text += $" {timeSpan.Hours} ";
            text += timeSpan.Hours == 1 ? Resources.Label_Hour : Resources.Label_Hours;

            text += $" {timeSpan.Minutes} ";
            text += timeSpan.Minutes == 1 ? Resources.Label_Minute : Resources.Label_Minutes;

            text += $" {timeSpan.Seconds} ";
            text += timeSpan.Seconds == 1 ? Resources.Label_Second : Resources.Label_Seconds;

            return text;
        }

        private static void NavigateToGsmSetup()
        {
            // Passes the configured target string straight to Process.Start, with no check on the
            // result.
            Process.Start(Globals.LinkToGsmSetup);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
