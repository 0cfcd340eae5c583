/*
 * Backs the connected-devices page. It follows the device search and selection of the shared
 * ConnectedDevices singleton and wraps the selected transmitter and converter in new
 * ConnectedDevice objects. It then fills those objects by reading the device through the injected
 * services, one blocking call at a time on a thread-pool task, while IsReloadingDevice reports
 * that work is in progress. A one-second dispatcher timer advances the displayed device clock
 * between reads. A configuration-written messenger message only queues a reload for the next
 * NavigatedTo. Commands cover reloading, restarting or steering the port search, opening the
 * product page, navigating, and writing the host time to the device through a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Datasuite.Annotations;
using Datasuite.ObservableDictionary;
using Datasuite.Services;
using Datasuite.Services.NotificationService;
using Datasuite.Views.Dialogs;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.DeviceCommunication.WaterLevel;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.Localization;
using NLog;
using MaterialDesignThemes.Wpf;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Views;
using Datasuite.Views.Navigation;

namespace Datasuite.ViewModels
{
    /// <summary>
    /// The found and supported flags are computed from the two ConnectedDevice fields, so their
    /// setters raise the flags' change notifications. Title, ViewModelType, NavigatedTo and
    /// NavigatedFrom are the members this page offers as an IViewModel.
    /// </summary>
    public class ConnectDevicesViewModel : IViewModel, INotifyPropertyChanged
    {       
        /// Service for reading the status of the connected devices
        private readonly IReadDeviceStatus _readDeviceStatusService;

        /// This service is responsible for the overall navigation of the application
        private readonly IViewNavigationService _navigationService;

        /// Service for accessing the device channels
        private readonly IChannelProvider _channelProvider;

        /// Service for reading the general device configuration
        private readonly IGeneralDeviceConfiguration _generalDeviceConfiguration;

        /// Service for reading several device infos
        private readonly IReadDeviceInfos _readDeviceInfos;

        /// Service for changing the recording configuration of a device
        private readonly IRecordingConfiguration _recordingConfiguration;

        /// The notification service
        private readonly INotificationService _notificationService;

        /// Service for reading the current recording status of a device
        private readonly IReadRecordingStatusService _recordingStatusService;

        /// Service for pool level calculations
        private readonly IWaterLevel _waterLevel;

        /// Service for the reading of custom channel names
        private readonly IChannelNameService _channelNameService;

        /// True if the device is not searching anymore, otherwise false
        private bool _isNotSearchingForDevice;

        /// True if the device is reloading, otherwise false
        private bool _isReloadingDevice;

        /// String containing the file path to the picture of the converter
        private string _converterPicturePath;

        /// String containing the file path to the product website
        private string _deviceProductUrl;

        /// String containing the image path
        private string _devicePicturePath;

        /// List of supported devices
        public List<string> SupportedDevicesList => Globals.SupportedDevicesList;

        /// List of unsupported devices
        public List<string> UnsupportedDevicesList => Globals.UnsupportedDevicesList;

        /// List of supported converter
        public List<string> SupportedConverterList => Globals.SupportedConverterList;

        /// List with actions to quick execute
        private ObservableCollection<DirectAction> _directActions;

        /// Time keeper of the view model
        private DispatcherTimer _updateDeviceTimeTimer;
        
        /// Main connected transmitter device 
        private ConnectedDevice _connectedTransmitterDevice;

        /// Main connected converter 
        private ConnectedDevice _connectedConverter;

        /// <summary>
        /// RefreshData sets this flag and NavigatedTo consumes it once, clearing it before it
        /// reloads. Several messages that arrive before the next visit therefore still cause a
        /// single reload.
        /// </summary>
        private bool _refreshDataOnNavigate;

        /// <summary>
        /// Initialises the view model
        /// </summary>
        public ConnectDevicesViewModel(IReadDeviceStatus readDeviceStatusService, IViewNavigationService navigationService, 
            IChannelProvider channelProvider, IGeneralDeviceConfiguration generalDeviceConfiguration, 
            IReadDeviceInfos readDeviceInfos, IRecordingConfiguration recordingConfiguration, 
            INotificationService notificationService, IReadRecordingStatusService recordingStatusService, 
            IWaterLevel waterLevel, IChannelNameService channelNameService)
        {
            // The services are only stored here. They are used later by the device reads, by the
            // time sync and by navigation.
            _readDeviceStatusService = readDeviceStatusService;
            _navigationService = navigationService;
            _channelProvider = channelProvider;
            _generalDeviceConfiguration = generalDeviceConfiguration;
            _readDeviceInfos = readDeviceInfos;
            _recordingConfiguration = recordingConfiguration;
            _notificationService = notificationService;
            _recordingStatusService = recordingStatusService;
            _waterLevel = waterLevel;
            _channelNameService = channelNameService;
           
            // No reload is pending at construction. Only the configuration-written message sets
            // this flag.
            _refreshDataOnNavigate = false;

            // The navigation shortcuts are built before anything binds to them, and NavigatedTo
            // rebuilds them on every visit.
            InitializeDirectActions();
            // The timer ticks every second on the dispatcher of the creating thread. This matches
            // the one-second step in IncrementDeviceTime, so the shown clock keeps running without
            // querying the device.
            UpdateDeviceTimeTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 1) };
            // The lambda reads ConnectedTransmitterDevice at each tick, so after a selection
            // change it is the new device's clock that advances. The converter's time is never
            // advanced.
            UpdateDeviceTimeTimer.Tick += (o, s) => IncrementDeviceTime(ConnectedTransmitterDevice);
            // The timer is started once and is not stopped anywhere in this class. While no
            // transmitter is selected, each tick returns early.
            UpdateDeviceTimeTimer.Start();

            // A port list change and a started search both mark a search as running. Both
            // outcomes, devices found or none found, mark it as finished.
            ConnectedDevices.Instance.ComPortsChangedEvent += (sender, args) => { IsNotSearchingForDevice = false; };
            ConnectedDevices.Instance.StartedSearchEvent += (sender, args) => { IsNotSearchingForDevice = false; };
            ConnectedDevices.Instance.NoDevicesFoundEvent += (sender, args) => { IsNotSearchingForDevice = true; };
            ConnectedDevices.Instance.DevicesFoundEvent += (sender, args) => { IsNotSearchingForDevice = true; };

            // ComPortsSearchState only passes through to the singleton, so the singleton's
            // port-state event is forwarded as a change of that property and bindings re-read it.
            ConnectedDevices.Instance.PortsStateChangedEvent += (sender, args) => { OnPropertyChanged(nameof(ComPortsSearchState)); };

            // Device data is loaded in SelectedDeviceChanged, which runs each time the singleton
            // raises this event.
            ConnectedDevices.Instance.SelectedDeviceChanged += SelectedDeviceChanged;

            // This listens for string messages sent with the MessengerConfigWritten token. The
            // payload is ignored, and the reload is queued for the next NavigatedTo rather than
            // run at once.
            Messenger.Default.Register<string>(this, Globals.MessengerConfigWritten, RefreshData);

            // The search starts only after every handler above is attached, so the events it
            // raises reach this view model.
            ConnectedDevices.Instance.StartSearchForConnectedDevices();
        }

        /// <summary>
        /// Handling the ready status of the devices
        /// </summary>
        public ObservableCollection<ComPortSearchDeviceStatus> ComPortsSearchState
        {
            // When the singleton has no collection yet, a new empty one is returned on each get
            // and is not stored. Bindings then see an empty list instead of null.
            get => ConnectedDevices.Instance.ComPortsSearchState ?? new ObservableCollection<ComPortSearchDeviceStatus>();
        } 

        /// <summary>
        /// True if the device is not searching. Can be used to reset the gui
        /// </summary>
        public bool IsNotSearchingForDevice
        {
            get => _isNotSearchingForDevice;
            set
            {
                // Equal values return early, so repeated search events with the same outcome raise
                // no change notification.
                if (_isNotSearchingForDevice == value)
                {
                    return;
                }

                _isNotSearchingForDevice = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns true if a converter is found, otherwise false
        /// </summary>
        public bool IsConverterFound => _connectedConverter != null;

        /// <summary>
        /// Returns true if an unsupported device is found
        /// </summary>
        public bool IsASingleUnsupportedDeviceFound => IsASingleDeviceFound && !_connectedTransmitterDevice.Device.IsSupported;

        /// <summary>
        /// Returns true if a supported device is found
        /// </summary>
        public bool IsASingleSupportedDeviceFound => IsASingleDeviceFound && _connectedTransmitterDevice.Device.IsSupported;

        /// <summary>
        /// Returns true if a device is found
        /// </summary>
        public bool IsASingleDeviceFound => _connectedTransmitterDevice != null;

        /// <summary>
        /// True if the device is reloading, otherwise false
        /// </summary>
        public bool IsReloadingDevice
        {
            get => _isReloadingDevice;
            set
            {
                if (_isReloadingDevice == value)
                {
                    return;
                }

                // The busy flag is set true before each read and false in the finally blocks of
                // ReadDeviceInfos and ReadConverterInfos. The guard above keeps consecutive equal
                // assignments silent.
                _isReloadingDevice = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// String containing the image path
        /// </summary>
        public string ConverterPicturePath
        {
            get => _converterPicturePath;
            set
            {
                // string.Equals treats two nulls as equal, so clearing a path that is already null
                // raises nothing.
                if (string.Equals(_converterPicturePath,value))
                {
                    return;
                }

                _converterPicturePath = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// String containing the file path to the product website
        /// </summary>
        public string DeviceProductUrl
        {
            get => _deviceProductUrl;
            set
            {
                if (string.Equals(_deviceProductUrl, value))
                {
                    return;
                }

                _deviceProductUrl = value;
                // Raising the command property makes bindings fetch
                // OpenProductPageInBrowserCommand again, which creates a new RelayCommand. The URL
                // itself is read only when the command runs.
                OnPropertyChanged(nameof(OpenProductPageInBrowserCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// String containing the image path
        /// </summary>
        public string DevicePicturePath
        {
            get => _devicePicturePath;
            set
            {
                if (string.Equals(_devicePicturePath, value))
                {
                    return;
                }

                _devicePicturePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The view model title
        /// </summary>
        public string Title => Resources.Title_ConnectedDevices;

        /// <summary>
        /// The type of view model
        /// </summary>
        public ViewModelType ViewModelType => ViewModelType.DeviceBased;

        /// <summary>
        /// Command to quick navigate to a certain view. (Parameter must be a valid view string)
        /// </summary>
        public ICommand NavigateToCommand => new RelayCommand<string>(NavigateTo);

        /// <summary>
        /// Command to reload the device data
        /// </summary>
        public ICommand ReloadDeviceDataCommand => new RelayCommand(ReloadDeviceData);
        /// <summary>
        /// Command to open the sync device time dialog
        /// </summary>
        public ICommand SyncDeviceTimeCommand => new RelayCommand(SyncDeviceTime);

        /// <summary>
        /// Command to restart the search for connected devices. Necessary if for example the com port is occupied.
        /// </summary>
        public ICommand RestartSearchForNewDevicesCommand => new RelayCommand(StartSearchForDevices);

        /// <summary>
        /// Command to open the product webpage in the standard web browser
        /// </summary>
        public ICommand OpenProductPageInBrowserCommand => new RelayCommand(OpenProductPageInBrowser);
        
        /// <summary>
        /// Command to select a com port as search origin
        /// </summary>
        public ICommand SelectComPortCommand => new RelayCommand<string>(SelectComPort);       

        /// <summary>
        /// List with actions to quick execute
        /// </summary>
        public ObservableCollection<DirectAction> DirectActions
        {
            get => _directActions;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Every InitializeDirectActions call passes a new collection and therefore always
                // raises a change.
                if (Equals(_directActions, value))
                {
                    return;
                }

                _directActions = value;
                OnPropertyChanged();
            }
        }      

        /// <summary>
        /// Timer keeper of the view model
        /// </summary>
        public DispatcherTimer UpdateDeviceTimeTimer
        {
            get => _updateDeviceTimeTimer;
            set
            {
                if (Equals(_updateDeviceTimeTimer, value))
                {
                    return;
                }

                // Assigning a new timer only stores it here. The Tick handler from the constructor
                // stays on the old timer, and the new one is not started.
                _updateDeviceTimeTimer = value;
                OnPropertyChanged();
            }
        }   

        /// <summary>
        /// The main connected transmitter device found
        /// </summary>
        public ConnectedDevice ConnectedTransmitterDevice
        {
            get => _connectedTransmitterDevice;
            private set
            {
                if (Equals(_connectedTransmitterDevice, value))
                {
                    return;
                }

                _connectedTransmitterDevice = value;
                // Each flag computed from this field is announced here along with the property
                // itself, because the flags have no setters of their own.
                OnPropertyChanged(nameof(IsASingleUnsupportedDeviceFound));
                OnPropertyChanged(nameof(IsASingleSupportedDeviceFound));
                OnPropertyChanged(nameof(IsASingleDeviceFound));
                OnPropertyChanged(nameof(IsConnectedDeviceSupported));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The main connected converter found
        /// </summary>
        public ConnectedDevice ConnectedConverter
        {
            get => _connectedConverter;
            private set
            {
                if (Equals(_connectedConverter, value))
                {
                    return;
                }

                _connectedConverter = value;
                // IsConverterFound is derived from this field, so it is announced together with
                // it.
                OnPropertyChanged(nameof(IsConverterFound));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The main connected device is supported by the kolibri connect app
        /// </summary>
        public bool IsConnectedDeviceSupported => ConnectedTransmitterDevice?.Device?.IsSupported == true;

        /// <summary>
        /// Called if the view model is navigated to
        /// </summary>
        public void NavigatedTo()
        {
            // The view receives a new DirectActions collection on every visit.
            InitializeDirectActions();

            // Refresh the data if a programming operation was successful
            if (_refreshDataOnNavigate)
            {
                // The flag is cleared before the reload starts. A message that arrives during the
                // reload therefore queues one more reload instead of being lost.
                _refreshDataOnNavigate = false;
                // ReloadDeviceData is async void, so NavigatedTo returns before the device reads
                // finish. IsReloadingDevice reports their progress.
                ReloadDeviceData();
            }
        }

        /// <summary>
        /// Called when the view model is navigated from
        /// </summary>
        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Handles a messenger request to reload the device related data
        /// </summary>
        /// <param name="obj"></param>
        private void RefreshData(string obj)
        {
            // This only records the request. The device is read later, in NavigatedTo.
            _refreshDataOnNavigate = true;
        }

        /// <summary>
        /// Reads all device infos of all connected devices
        /// </summary>
        private async void SelectedDeviceChanged(object sender, EventArgs e)
        {
            // Each selection builds new ConnectedDevice wrappers from the singleton's current
            // transmitter and converter. Values read into a previous wrapper are not reused.
            if (ConnectedDevices.Instance.SelectedDevice != null)
            {
                ConnectedTransmitterDevice = new ConnectedDevice(ConnectedDevices.Instance.SelectedDevice);
                // The picture and URL are updated only when a transmitter exists. When there is
                // none, the previous picture path and product URL stay as they were.
                DevicePicturePath = ConnectedTransmitterDevice.PicturePath;
                DeviceProductUrl = ConnectedTransmitterDevice.ProductUrl;
            }
            else
            {
                ConnectedTransmitterDevice = null;
            }

            if (ConnectedDevices.Instance.SelectedConverter != null)
            {
                    ConnectedConverter = new ConnectedDevice(ConnectedDevices.Instance.SelectedConverter);
                    // The converter picture follows the same rule: it is updated only when a
                    // converter is selected and otherwise keeps its last value.
                    ConverterPicturePath = ConnectedConverter.PicturePath;
            }
            else
            {
                ConnectedConverter = null;
            }

            // The transmitter is read first and the converter afterwards. Because each read is
            // awaited, the two never overlap.
            if (IsASingleDeviceFound)
            {
                IsReloadingDevice = true;
                // Dispatcher.Invoke with an async lambda returns the lambda's Task, and that Task
                // is awaited here. The read starts on the UI thread, and this handler continues
                // only once it has completed.
                await Application.Current.Dispatcher.Invoke(async () => await ReadDeviceInfos(ConnectedTransmitterDevice));
                
            }

            if (IsConverterFound)
            {
                // The flag is set again because the transmitter read's finally has already cleared
                // it. ReadConverterInfos also sets it itself.
                IsReloadingDevice = true;
                await Application.Current.Dispatcher.Invoke(async () => await ReadConverterInfos(ConnectedConverter));
                
            }

            // These are raised once more after the reads, even though the references have not
            // changed, so bindings re-read the wrapper values that the reads filled in.
            OnPropertyChanged(nameof(ConnectedTransmitterDevice));            
            OnPropertyChanged(nameof(ConnectedConverter));
            OnPropertyChanged(nameof(IsASingleDeviceFound));            
            OnPropertyChanged(nameof(IsConverterFound));

            // Only the full read of a supported transmitter sets HasRecordError. The dialog opens
            // after all reads have finished, and awaiting DialogHost.Show keeps this handler
            // waiting until the dialog closes.
            if (IsASingleDeviceFound && ConnectedTransmitterDevice != null && ConnectedTransmitterDevice.HasRecordError)
            {
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    var view = new DeviceRecordErrorDialog();
                    await DialogHost.Show(view, Globals.RootDialog);
                });
            }
        }

        /// <summary>
        /// Reloads all device data - do nothing if no device is connected
        /// </summary>
        private async void ReloadDeviceData()
        {
            // Without a transmitter there is nothing to read. Converters are never reloaded by
            // this method.
            if (!IsASingleDeviceFound)
            {
                return;
            }

            // Callers such as NavigatedTo, the reload command and SyncDeviceTimeClosed return
            // before this read completes, because this method is async void.
            await ReadDeviceInfos(ConnectedTransmitterDevice);
        }

        /// <summary>
        /// Method that reads various device infos for the passed converter device info. The method uses a parallel thread to read the date.
        /// </summary>
        /// <param name="connectedConverter">The connected converter</param>
        private async Task ReadConverterInfos(ConnectedDevice connectedConverter)
        {
            IsReloadingDevice = true;
            var device = connectedConverter.Device;

            try
            {
                // The handler is opened with a second argument of true, unlike in ReadDeviceInfos,
                // and stays open for the whole basic read. FetchBasicInfos handles failures of
                // individual values itself, so this catch mainly sees errors from opening or
                // disposing the handler.
                using (var communicationHandler = new CommunicationHandler(ViewTypes.ConnectDevices, true))
                {
                    await FetchBasicInfos(connectedConverter);
                }
                
            }
            catch (Exception ex)
            {
                // There is no shared error flag in this method, so this notification can follow
                // notifications already shown inside FetchBasicInfos.
                Logger.Warn(ex, $"Error while Reading available device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
            }
            finally
            {
                // Clearing the flag in finally ends the busy indicator after both success and
                // failure.
                IsReloadingDevice = false;
            }
        }

        /// <summary>
        /// Method that reads device info independant from the communication module
        /// </summary>
        /// <param name="connectedDevice">The connected device</param>
        private async Task FetchBasicInfos(ConnectedDevice connectedDevice)
        {
            IDevice device = connectedDevice.Device;

            // This flag is local to the call. It limits the serial number, class, group and
            // firmware reads to one notification between them. The device type read before them
            // shows its own notification without checking or setting the flag. Example: if type
            // and serial both fail, two notifications appear; if serial, class and group fail, one
            // appears.
            var errorOccurredWhileBasicInfoReading = false;

            // Get the current device type
            try
            {
                // Each blocking device call runs on a thread-pool task so the UI thread is not
                // held. The await finishes before the next read starts, so the reads in this
                // method run one after another.
                connectedDevice.CurrentDeviceType = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceType(device));
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Error while Reading type from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                // A failing read writes an empty string into its property. A value from an earlier
                // read of the same wrapper is therefore overwritten, not kept.
                connectedDevice.CurrentDeviceType = string.Empty;
            }

            // Get device serial number
            try
            {
                connectedDevice.SerialNumber = await Task.Factory.StartNew(() => _readDeviceInfos.ReadSerialNumber(device));
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Error while Reading serialnumber from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                if (!errorOccurredWhileBasicInfoReading)
                {
                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    errorOccurredWhileBasicInfoReading = true;
                }
                connectedDevice.SerialNumber = string.Empty;
            }

            // Get the device class
            try
            {
                // The class and group results pass through ToString, so the view receives their
                // text form.
                connectedDevice.DeviceClass = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceClass(device).ToString());
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Error while Reading device class from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                if (!errorOccurredWhileBasicInfoReading)
                {
                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    errorOccurredWhileBasicInfoReading = true;
                }
                connectedDevice.DeviceClass = string.Empty;
            }

            // Get the device group
            try
            {
                connectedDevice.DeviceGroup = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceGroup(device).ToString());
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Error while Reading device group from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                if (!errorOccurredWhileBasicInfoReading)
                {
                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    errorOccurredWhileBasicInfoReading = true;
                }
                connectedDevice.DeviceGroup = string.Empty;
            }

            // Get the device firmware version
            try
            {
                connectedDevice.DeviceFirmwareVersion = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceFirmwareVersion(device));
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Error while Reading firmware version from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                if (!errorOccurredWhileBasicInfoReading)
                {
                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    errorOccurredWhileBasicInfoReading = true;
                }
                connectedDevice.DeviceFirmwareVersion = string.Empty;
            }
        }

        /// <summary>
        /// Method that reads various device infos for the passed device info. The method uses a parallel thread to read the date.
        /// </summary>
        /// <param name="connectedDevice">The connected device</param>
        private async Task ReadDeviceInfos(ConnectedDevice connectedDevice)
        {
            // This method sets the busy flag itself, so ReloadDeviceData also shows progress. The
            // finally at the end clears it.
            IsReloadingDevice = true;
            IDevice device = connectedDevice.Device;

            // One flag covers the whole call: after the first guarded failure shows a
            // notification, later guarded failures only log. The channel-value block ignores the
            // flag and always notifies, and FetchBasicInfos keeps its own flag.
            var errorOccurredWhileBasicInfoReading = false;
            try
            {
                // Every read in this call shares one communication handler, which is disposed
                // after the device type read at the end.
                using (var communicationHandler = new CommunicationHandler(ViewTypes.ConnectDevices))
                {
                    // A supported non-converter device gets the full read below, and an
                    // unsupported device gets only FetchBasicInfos. A supported converter matches
                    // neither branch and gets only the type read after them.
                    if (!connectedDevice.IsConverter && connectedDevice.Device.IsSupported)
                    {
                        // Read available device channels
                        // get the available device channel types
                        if (device.DeviceInfo.ChannelTypes == null)
                        {
                            try
                            {
                                var deviceInfo = device.DeviceInfo;
                                deviceInfo.ChannelTypes = await Task.Factory.StartNew(() => _channelProvider.ReadAvailableChannelsFromDevice(device));
                            }
                            catch (Exception ex)
                            {
                                // On failure ChannelTypes stays null, so the next reload tries
                                // again. The channel list is cleared so that no channels from an
                                // earlier read remain.
                                Logger.Warn(ex, $"Error while Reading available channels from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                                if (!errorOccurredWhileBasicInfoReading)
                                {
                                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                    errorOccurredWhileBasicInfoReading = true;
                                }
                                // In case of an error clear the current channel infos
                                connectedDevice.AvailableChannels.Clear();
                            }
                        }                

                        // max value per channel
                        try
                        {
                            var deviceInfo = connectedDevice.Device.DeviceInfo;
                            // On success the max and min arrays replace those stored on
                            // DeviceInfo. On failure the previous arrays stay, or null on a first
                            // read, which makes the value block below skip.
                            deviceInfo.ChannelMaxValues = await Task.Factory.StartNew(() => _channelProvider.ReadMaxOfPhysicalChannels(connectedDevice.Device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while reading max. values per channel from device: Name: {connectedDevice.Device.DeviceInfo.Name}, Id: {connectedDevice.Device.Id}");

                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                        }

                        // min value per channel
                        try
                        {
                            var deviceInfo = connectedDevice.Device.DeviceInfo;
                            deviceInfo.ChannelMinValues = await Task.Factory.StartNew(() => _channelProvider.ReadMinOfPhysicalChannels(connectedDevice.Device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while reading min. values per channel from device: Name: {connectedDevice.Device.DeviceInfo.Name}, Id: {connectedDevice.Device.Id}");

                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                        }

                        // get and normalize the available device channel values as well
                        try
                        {
                            // All three arrays must be present and non-empty. Otherwise no values
                            // are read and the channel list is left unchanged, apart from the
                            // fallback further below.
                            if (device.DeviceInfo.ChannelTypes != null && device.DeviceInfo.ChannelTypes.Length > 0 && device.DeviceInfo.ChannelMaxValues != null && device.DeviceInfo.ChannelMaxValues.Length > 0 && device.DeviceInfo.ChannelMinValues != null && device.DeviceInfo.ChannelMinValues.Length > 0)
                            {
                                // The raw values are indexed by the same positions as ChannelTypes
                                // and are used exactly as read; no scaling happens here.
                                var rawChannelValues = await Task.Factory.StartNew(() => _channelProvider.ReadValuesOfPhysicalChannels(device));

                                var normalizedChannelValues = rawChannelValues;

                                // clear the available channel dictionary 
                                connectedDevice.AvailableChannels.Clear();

                                // Custom names are looked up by channel type. A type that has no
                                // entry gets a null name.
                                var channelInfos = _channelNameService.GetChannelsWithNames(device);

                                // Only physical types other than NotSupported are listed. Each
                                // type's position in ChannelTypes indexes values, max and min
                                // alike. Example: ChannelTypes [A, B, C] with physical types [B,
                                // NotSupported, C] gives B index 1 and C index 2. A physical type
                                // absent from ChannelTypes gives IndexOf -1, and indexing with it
                                // throws. The catch below then reports the error, and the entries
                                // added so far are kept.
                                foreach (var channel in device.DeviceInfo.PhysicalChannelTypes.Where(ch => ch != ChannelType.NotSupported))
                                {
                                    var channelIndex = Array.IndexOf(device.DeviceInfo.ChannelTypes, channel);
                                    connectedDevice.AvailableChannels.Add(new KeyValuePair<ChannelType, ChannelValue>(channel,
                                        new ChannelValue
                                        {
                                            Value = normalizedChannelValues[channelIndex],
                                            ChannelMax = device.DeviceInfo.ChannelMaxValues[channelIndex],
                                            ChannelMin = device.DeviceInfo.ChannelMinValues[channelIndex],
                                            ChannelName = channelInfos.FirstOrDefault(x => x.ChannelType == channel)?.Name,
                                        }));
                                }

                                // Add calculated water level value into channel dictionary
                                if (_waterLevel.IsWaterLevelAvailable(device))
                                {
                                    ChannelType channelType;
                                    var calculationType = _waterLevel.ReadCalculationType(device);
                                    // The calculation type decides which of the three water-column
                                    // channel types the computed value is stored under. Any other
                                    // type throws, which the catch below turns into a warning and
                                    // a notification after the physical channels have already been
                                    // added.
                                    switch (calculationType)
                                    {
                                        case WaterLevelCalculationType.HeightOfWater:
                                            channelType = ChannelType.mH20_E;
                                            break;
                                        case WaterLevelCalculationType.DepthToWater:
                                            channelType = ChannelType.mH20_F;
                                            break;
                                        case WaterLevelCalculationType.HeightOfWaterAboveSea:
                                            channelType = ChannelType.mH20_G;
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }

                                    // The water level is appended after the physical channels and
                                    // is computed from the same raw values that were read above.
                                    // Its min and max are fixed at zero.
                                    connectedDevice.AvailableChannels.Add(new KeyValuePair<ChannelType, ChannelValue>(channelType,
                                        new ChannelValue
                                        {
                                            Value = _waterLevel.ReadCalculatedValue(device, normalizedChannelValues),
                                            ChannelMax = 0.0, //shouldn't display them later anyway
                                            ChannelMin = 0.0, //shouldn't display them later anyway
                                            ChannelName = channelInfos.FirstOrDefault(x => x.ChannelType == channelType)?.Name,
                                        }));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This catch notifies without consulting the shared flag, so it can
                            // add a second notification within the same call.
                            Logger.Warn(ex, $"Error while Reading available channels from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");

                            _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                        }

                        // In "Levelgauge mode" device has no channels
                        if (device.DeviceInfo.ChannelTypes != null && connectedDevice.AvailableChannels.Count <= 0)
                        {
                            foreach (var channel in device.DeviceInfo.PhysicalChannelTypes.Where(ch => ch != ChannelType.NotSupported))
                            {
                                connectedDevice.AvailableChannels.Add(new KeyValuePair<ChannelType, ChannelValue>(channel, new ChannelValue()));
                            }
                        }

                        // Get the device name
                        try
                        {
                            // From here on, each value is read in turn. A failure writes a
                            // fallback: empty strings for texts, DateTime.MinValue for the time, 0
                            // for the battery, false for the flags, NotRecording for the status,
                            // and the text ERROR for memory.
                            connectedDevice.DeviceName = await Task.Factory.StartNew(() => _generalDeviceConfiguration.ReadDeviceName(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading device name from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.DeviceName = string.Empty;
                        }

                        // Get the device serial number
                        try
                        {
                            connectedDevice.SerialNumber = await Task.Factory.StartNew(() => _readDeviceInfos.ReadSerialNumber(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading serialnumber from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.SerialNumber = string.Empty;
                        }

                        // Get the device unique serial number
                        try
                        {
                            connectedDevice.UniqueSerialNumber = await Task.Factory.StartNew(() => _readDeviceInfos.ReadUniqueSerialNumber(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading unique serialnumber from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.UniqueSerialNumber = string.Empty;
                        }

                        // Get the device class
                        try
                        {
                            connectedDevice.DeviceClass = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceClass(device).ToString());
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading device class from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.DeviceClass = string.Empty;
                        }

                        // Get the device group
                        try
                        {
                            connectedDevice.DeviceGroup = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceGroup(device).ToString());
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading device group from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.DeviceGroup = string.Empty;
                        }

                        // Get the device firmware version
                        try
                        {
                            connectedDevice.DeviceFirmwareVersion = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceFirmwareVersion(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading firmware version from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.DeviceFirmwareVersion = string.Empty;
                        }

                        // Get the device comment
                        try
                        {
                            connectedDevice.DeviceNotes = await Task.Factory.StartNew(() => _generalDeviceConfiguration.ReadDeviceComment(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading comment from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.DeviceNotes = string.Empty;
                        }

                        // Get the device time
                        try
                        {
                            // If the device read throws, reading task.Result inside ContinueWith
                            // rethrows it wrapped in an AggregateException. The awaited task still
                            // faults, so the catch below runs.
                            connectedDevice.DeviceTime = await Task.Factory.StartNew(() => _readDeviceStatusService.ReadDeviceTime(device)).ContinueWith(task => task.Result);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading device time from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            // The one-second timer keeps adding to this value, so after a failed
                            // read the display counts up from DateTime.MinValue.
                            connectedDevice.DeviceTime = DateTime.MinValue;
                        }
                        
                        // Get the battery level
                        try
                        {
                            connectedDevice.BatteryLevel = await Task.Factory.StartNew(() => _readDeviceStatusService.ReadBatteryLevelPercent(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading Battery level from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.BatteryLevel = 0;
                        }

                        // Get the charging status
                        try
                        {
                            connectedDevice.IsCharging = await Task.Factory.StartNew(() => _readDeviceStatusService.IsCharging(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading Charging status from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.IsCharging = false;
                        }

                        // Get the memory status
                        try
                        {
                            // The percentage is formatted with up to two decimals in the current
                            // culture, then suffixed with a percent sign. Example: 42.567 becomes
                            // 42.57% and 50 becomes 50%.
                            connectedDevice.LastRecordUsedMemory = await Task.Factory.StartNew(() => _readDeviceStatusService.ReadLastRecordMemoryPercent(device).ToString("0.##") + "%");
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading used Memory from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.LastRecordUsedMemory = "ERROR";
                        }

                        // Get that status if in endless mode
                        try
                        {
                            connectedDevice.IsEndlessRecording = await Task.Factory.StartNew(() => _readDeviceStatusService.IsEndlessRecording(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading memory mode from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.IsEndlessRecording = false;
                        }

                        // Get the current device recording status
                        try
                        {
                            connectedDevice.RecordingStatus = await Task.Factory.StartNew(() => _recordingStatusService.ReadRecordingStatus(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading recording status from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.RecordingStatus = RecordingStatus.NotRecording;
                        }


                        // Get Peak Mode
                        try
                        {
                            connectedDevice.IsInPeak = await Task.Factory.StartNew(() => _readDeviceStatusService.IsInPeakMode(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading peak mode from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.IsInPeak = false;
                        }


                        // Get Record Errors
                        try
                        {
                            // SelectedDeviceChanged checks this value after the method returns to
                            // decide whether to show the record error dialog.
                            connectedDevice.HasRecordError = await Task.Factory.StartNew(() => _readDeviceStatusService.HasRecordError(device));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, $"Error while Reading potential record errors from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                            if (!errorOccurredWhileBasicInfoReading)
                            {
                                _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                                errorOccurredWhileBasicInfoReading = true;
                            }
                            connectedDevice.HasRecordError = false;
                        }
                    }
                    else
                    {
                        // Make sure to read basic information pertaining the connected
                        // device, even when not supported by local instance.
                        if (!connectedDevice.Device.IsSupported)
                        {
                            // FetchBasicInfos keeps its own error flag, so its notifications do
                            // not depend on the flag of this call.
                            await FetchBasicInfos(connectedDevice);
                        }
                    }

                    // Get the current device type
                    try
                    {
                        // This runs for every device whichever branch was taken. For an
                        // unsupported device, the type is read here again after FetchBasicInfos
                        // has already read it.
                        connectedDevice.CurrentDeviceType = await Task.Factory.StartNew(() => _readDeviceInfos.ReadDeviceType(device));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, $"Error while Reading type from device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                        if (!errorOccurredWhileBasicInfoReading)
                        {
                            _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                            errorOccurredWhileBasicInfoReading = true;
                        }
                        connectedDevice.CurrentDeviceType = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch is reached by failures outside the individual reads, such as opening
                // or disposing the communication handler. It notifies only if nothing has been
                // shown yet.
                Logger.Warn(ex, $"Error while Reading available device. Name:{device.DeviceInfo.Name}, ID: {device.Id}");
                if (!errorOccurredWhileBasicInfoReading)
                {
                    _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    errorOccurredWhileBasicInfoReading = true;
                }
            }
            finally
            {
                // The busy flag is always cleared here, even when SelectedDeviceChanged is about
                // to set it again for the converter.
                IsReloadingDevice = false;
            }
        }            

        /// <summary>
        /// Repeatedly increments the device time by 1 second
        /// </summary>
        /// <param name="connectedDevice">The connected device</param>
        private static void IncrementDeviceTime(ConnectedDevice connectedDevice)
        {
            if (connectedDevice == null)
            {
                return;
            }

            // Each tick adds one second to the last value read. Example: a time read as 10:15:00
            // shows 10:15:05 five ticks later. The next read replaces the value with the device's
            // own time.
            connectedDevice.DeviceTime = connectedDevice.DeviceTime.AddSeconds(1);
        }

        /// <summary>
        /// Selects a com port as search origin
        /// </summary>
        /// <param name="port"></param>
        private void SelectComPort(string port)
        {
            // The handler is opened with the name DeviceSearch and disposed as soon as
            // SelectComPort returns.
            using (new CommunicationHandler("DeviceSearch"))
            {
                ConnectedDevices.Instance.SelectComPort(port);
            }
        }

        /// <summary>
        /// Restarts the search for connected devices
        /// </summary>
        private void StartSearchForDevices()
        {
            // This uses the same handler pattern as SelectComPort. The search events then update
            // IsNotSearchingForDevice.
            using (new CommunicationHandler("DeviceSearch"))
            {
                ConnectedDevices.Instance.StartSearchForConnectedDevices();
            }
        }

        /// <summary>
        /// Opens the product webpage in the operating systems standard web browser
        /// </summary>
        private void OpenProductPageInBrowser()
        {
            // The URL of the current selection is read when the command runs and is passed to
            // Process.Start.
            var pageToOpen = DeviceProductUrl;
            Process.Start(pageToOpen);
        }

        /// <summary>
        /// Execution method for the StateChange command
        /// </summary>
        /// <param name="status"></param>
        public void ExecuteStateChangeToSearching(object status)
        {
            ComPortSearchDeviceStatus device = status as ComPortSearchDeviceStatus;
            // The parameter is expected to be a ComPortSearchDeviceStatus. Its state is set to
            // searching and stored in the singleton before the search on that port starts.
            device.PortSearch = Search.IsSearching;
            ConnectedDevices.Instance.StoreSearchCommand(device);
            // The flag is set at once instead of waiting for StartedSearchEvent, so the view shows
            // a running search immediately.
            IsNotSearchingForDevice = false;
            ConnectedDevices.Instance.StartSearchForConnectedDevices(device.PortName);
        }

        /// <summary>
        /// Execution method for the StateChange command
        /// </summary>
        /// <param name="status"></param>
        public void ExecuteStateChangeToStopping(object status)
        {
            ComPortSearchDeviceStatus device = status as ComPortSearchDeviceStatus;
            // This mirrors ExecuteStateChangeToSearching with the stopped state, stored before the
            // search on that port is stopped. IsNotSearchingForDevice is left unchanged here.
            device.PortSearch = Search.IsStopped;
            ConnectedDevices.Instance.StoreSearchCommand(device);
            ConnectedDevices.Instance.StopSearchForConnectedDevicesOnPort(device.PortName);
        }

        /// <summary>
        /// Shows a dialog to help the user to sync the device time
        /// </summary>
        private async void SyncDeviceTime()
        {
            // Each opening gets a fresh dialog view model. SyncDeviceTimeClosed runs when the
            // dialog closes; then its clock is stopped.
            var viewModel = new SyncDeviceTimeDialogViewModel();
            var view = new SyncDeviceTimeDialog { DataContext = viewModel };
            await DialogHost.Show(view, Globals.RootDialog, SyncDeviceTimeClosed);
            viewModel.Stop();
        }

        /// <summary>
        /// Sync time closed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void SyncDeviceTimeClosed(object sender, DialogClosingEventArgs eventArgs)
        {
            // A close parameter of false leaves the device untouched and skips the reload.
            if ((bool)eventArgs.Parameter == false)
            {
                return;
            }

            var device = ConnectedTransmitterDevice.Device;
            // The saved IANA zone name takes precedence. When it is null, the local system's IANA
            // zone is used.
            var timeZoneName = Properties.Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();

            try
            {
                using (new CommunicationHandler())
                {
                    // The clock is written only while the device is not recording. Otherwise an
                    // error notification is shown and nothing is written.
                    if (!_readDeviceStatusService.IsRecording(device))
                    {
                        // The current UTC time is converted into the chosen zone, and that local
                        // time is what gets written to the device.
                        var localDateTime = new DateTimeHelper(timeZoneName).LocalizeDateTime(DateTime.UtcNow);
                        _recordingConfiguration.WriteDeviceTime(device, localDateTime);                        
                    }
                    else
                    {
                        _notificationService.ShowError(Resources.Message_UnableToSyncTimeDeviceIsRecording);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown. The reload below runs in either case.
                Logger.Warn(ex, Resources.Error_ErrorWhileSyncTime);
                _notificationService.ShowError(Resources.Error_ErrorWhileSyncTime);
            }

            // The device time is read back along with all other data, and the one-second timer
            // advances from there.
            ReloadDeviceData();
        }
        
        /// <summary>
        /// Navigates directly to the view passed as string
        /// </summary>
        /// <param name="view"></param>
        private void NavigateTo(string view)
        {
            _navigationService.NavigateTo(view);
        }        

        /// <summary>
        /// Initializes the direct actions
        /// </summary>
        private void InitializeDirectActions()
        {
            // All three actions use the same NavigateToCommand, each with a different target view
            // and button text.
            DirectActions = new ObservableCollection<DirectAction>
            {
                new DirectAction(NavigateToCommand, ViewTypes.ReadData, Resources.Button_ReadDataRecords),
                new DirectAction(NavigateToCommand, ViewTypes.LiveData, Resources.Button_StartMeasurement),
                new DirectAction(NavigateToCommand, ViewTypes.ProgramDevice, Resources.Button_ConfigureDevice)
            };
        }

        /// <summary>
        /// Informs the UI about a property changed
        /// </summary>
        /// <param name="propertyName"></param>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The attribute marks this as the change-notification method for code analysis.
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A single NLog logger, named after this class, is shared by all instances.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
