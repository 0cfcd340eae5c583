/*
 * Mirrors two shared singletons into bindable properties: the device selection held by
 * ConnectedDevices and the record selection held by SelectedDataRecords. The constructor
 * subscribes to record-selection changes. Initialize subscribes to device-selection changes and
 * builds the tools collection and the demo device list, so device changes are reflected only after
 * Initialize has run. On each change the singleton's current state is copied into a fresh property
 * value, and notifications are raised for the computed properties that depend on it. Choosing a
 * demo device here re-activates demo mode for that device type, and a command turns demo mode off.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MitaTix.Shared.Entities.Device;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Datasuite.Models;
using Datasuite.Models.DataRecord;
using Datasuite.Services;
using Datasuite.Views;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace Datasuite.ViewModels
{
    public class MainViewModel : ViewModelBase, IViewModel
    {
        private bool _isLoaded;
        private ToolsCollection _toolsCollection;
        private ConnectedDevice _chosenDevice;
        private bool _isChosenDeviceVisible;
        private ObservableCollection<DataRecord> _selectedRecords;
        private bool _isToolsPopupOpen;
        private List<DeviceInfo> _demoDevicesInfos;
        private DeviceInfo _selectedDemoDeviceInfo;

        public MainViewModel()
        {
            SelectedRecords = new ObservableCollection<DataRecord>();
            // Subscribed in the constructor rather than in Initialize, so record selection is
            // tracked even before Initialize is called.
            SelectedDataRecords.Instance.PropertyChanged += RecordSelectionChanged;
        }

        public void Initialize()
        {
            IsChosenDeviceVisible = false;
            // The handler ignores the event arguments and rereads
            // ConnectedDevices.Instance.SelectedDevice.
            ConnectedDevices.Instance.SelectedDeviceChanged += (s, e) => SelectedDeviceChanged();
            // IImportService must already be registered in SimpleIoc.Default, because this call
            // resolves it from the container.
            ToolsCollections = new ToolsCollection(SimpleIoc.Default.GetInstance<IImportService>());
            // Each entry comes from FirstOrDefault, so a device type not returned by
            // DeviceInfo.GetDevices() leaves a null slot in the list rather than being skipped.
            DemoDevicesInfos = new List<DeviceInfo>()
            {
                DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == DeviceType.LeoRecord),
                DeviceInfo.GetDevices().FirstOrDefault(x =>x.DeviceType == DeviceType.Leo5),
                DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == DeviceType.DCX22),
                DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == DeviceType.ADT1),
                DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == DeviceType.GSM2),
                DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == DeviceType.ARC1),
            };
        }

        /// <summary>
        /// Yields null when the logo file is absent, so a binding to it gets no image source
        /// instead of a missing path.
        /// </summary>
        public string LogoSource => File.Exists(Globals.LogoPath) ? Globals.LogoPath : null;

        public ToolsCollection ToolsCollections
        {
            get => _toolsCollection;
            private set
            {
                if (Equals(_toolsCollection, value)) return;
                _toolsCollection = value;
                RaisePropertyChanged();
            }
        }

        public ConnectedDevice ChosenDevice
        {
            get => _chosenDevice;
            set
            {
                if (Equals(_chosenDevice, value)) return;
                _chosenDevice = value;
                // IsSupportedDeviceSelected has no backing field and is derived from ChosenDevice,
                // so it must be re-notified whenever ChosenDevice changes.
                RaisePropertyChanged(nameof(IsSupportedDeviceSelected));
                RaisePropertyChanged();
            }
        }

        public bool IsSupportedDeviceSelected => ChosenDevice != null && ChosenDevice.Device.IsSupported;

        public bool IsChosenDeviceVisible
        {
            get => _isChosenDeviceVisible;
            set
            {
                if (_isChosenDeviceVisible == value) return;
                _isChosenDeviceVisible = value;
                RaisePropertyChanged();
            }
        }

        public string Title => Datasuite.Properties.Resources.Title_Colibri;

        public ViewModelType ViewModelType => ViewModelType.DeviceBased;

        public ObservableCollection<DataRecord> SelectedRecords
        {
            get => _selectedRecords;
            set
            {
                if (Equals(_selectedRecords, value)) return;
                _selectedRecords = value;
                // Both computed properties read the collection, and RecordSelectionChanged always
                // assigns a new collection instead of mutating the old one, so notifying here is
                // enough. For example, three selected records give IsRecordSelected true and the
                // text "3".
                RaisePropertyChanged(nameof(IsRecordSelected));
                RaisePropertyChanged(nameof(MultipleRecordsSelectedText));
                RaisePropertyChanged();
            }
        }

        public bool IsRecordSelected => SelectedRecords.Any();

        public string MultipleRecordsSelectedText => SelectedRecords.Count.ToString();

        public bool IsToolsPopupOpen
        {
            get => _isToolsPopupOpen;
            set
            {
                if (_isToolsPopupOpen == value) return;
                _isToolsPopupOpen = value;
                RaisePropertyChanged();
            }
        }

        public bool IsDemoModeActive => ConnectedDevices.Instance.IsDemoModeActive;

        public List<DeviceInfo> DemoDevicesInfos
        {
            get => _demoDevicesInfos;
            private set
            {
                if (Equals(_demoDevicesInfos, value)) return;
                _demoDevicesInfos = value;
                RaisePropertyChanged(nameof(DemoDevicesInfos));
            }
        }


        /// <summary>
        /// Comparing the two-letter name matches every Chinese UI culture, such as zh-CN and zh-TW.
        /// </summary>
        public bool IsChineseBased => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("zh");

        public DeviceInfo SelectedDemoDeviceInfo
        {
            get => _selectedDemoDeviceInfo;
            set
            {
                if (Equals(_selectedDemoDeviceInfo, value)) return;
                _selectedDemoDeviceInfo = value;
                RaisePropertyChanged(nameof(SelectedDemoDeviceInfo));
                // Only switches the demo device while demo mode is already on. A null selection
                // falls back to LeoRecord.
                if (ConnectedDevices.Instance.IsDemoModeActive)
                {
                    ConnectedDevices.Instance.ActivateDemoMode(_selectedDemoDeviceInfo?.DeviceType ?? DeviceType.LeoRecord);
                }
            }
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand.
        /// </summary>
        public ICommand DeactivateDemoModeCommand => new RelayCommand(DeactivateDemoMode);

        public ICommand ToggleToolsPopup => new RelayCommand(() =>
       {
           IsToolsPopupOpen = true;
       });

        private void RecordSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on any property change of the singleton, whatever the property name, and takes
            // a copy of its current Records.
            SelectedRecords = new ObservableCollection<DataRecord>(SelectedDataRecords.Instance.Records);
        }

        public void NavigatedTo()
        {
        }

        public void NavigatedFrom()
        {
        }

        public void OnLoaded()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
            }                
        }

        public void OnUnloaded()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
            }
        }

        private void SelectedDeviceChanged()
        {
            if (ConnectedDevices.Instance.SelectedDevice == null)
            {
                ChosenDevice = null;
                // With no device selected, both the chosen device and its visibility are cleared
                // together.
                IsChosenDeviceVisible = false;
            }
            else
            {
                // The device stays chosen even if it is unsupported, but it is only made visible
                // when Device.IsSupported is true.
                var chosenDevice = new ConnectedDevice(ConnectedDevices.Instance.SelectedDevice);
                ChosenDevice = chosenDevice;
                IsChosenDeviceVisible = chosenDevice.Device.IsSupported;
            }

            // IsDemoModeActive reads the singleton directly and has no field of its own, so it is
            // refreshed on every device change.
            RaisePropertyChanged(nameof(IsDemoModeActive));
        }

        private void DeactivateDemoMode()
        {
            ConnectedDevices.Instance.DeactivateDemoMode();
        }
    }
}
