/*
 * Keeps one shared list of serial-port devices found by the Garviza finder, along with the
 * selected port, device and converter, and reports changes through PropertyChanged and several
 * events for data binding. The private constructor hooks finder and user-system events. A COM port
 * change rebuilds the per-port search state and starts a new search. Each port result turns
 * library devices into MitaTix Device entities in Devices. The end of a search picks a best port.
 * Choosing a port derives the selected device and converter by matching serial port names. Demo
 * mode replaces hardware search with one demo device read from a memory file.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MitaTix.Shared.Entities.Device;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using Datasuite.Annotations;
using Datasuite.Services;
using Garviza.IO.FindDevices;
using Device = Garviza.IO.Devices.Device;

namespace Datasuite.Models
{
    /// <summary>
    /// Process-wide singleton reached through Instance. Consumers subscribe to its events and bind
    /// to its properties instead of creating their own finder.
    /// </summary>
    public class ConnectedDevices : INotifyPropertyChanged
    {
        #region Constructor and Singleton stuff

        /// <summary>
        /// Created lazily by Instance and never reset, so every caller shares the same finder, user
        /// system and Devices list.
        /// </summary>
        private static ConnectedDevices _instance;
        private static readonly object SingletonLock = new object();
        /// <summary>
        /// Held around the public calls that store search flags or start and stop searches, so
        /// those calls into _userSystem and _deviceFinder never run concurrently with each other.
        /// </summary>
        private static readonly object UserSystemListLock = new object();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the COM port list, persisted per-port search flags, the last known working
        /// port, the priority list and the ConnectedDevices map read when a port reports devices.
        /// </summary>
        private readonly Garviza.IO.UserSystem.WindowsPCUserSystem _userSystem;
        private readonly IFindDevices _deviceFinder;

        /// <summary>
        /// Category labels that UpdateComPortsSearchState assigns from each port's description
        /// text.
        /// </summary>
        private const string VirtualComPortsCategoryText = "Virtual COM Ports";
        private const string SerialComPortsCategoryText = "Serial COM Ports";
        private const string BluetoothPortsCategoryText = "Bluetooth Ports";
        private const string UnknownPortsCategoryText = "Generic Ports";

        public static ConnectedDevices Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test ensures only one construction if two threads race past the
                // first test.
                if (_instance == null)
                {
                    lock (SingletonLock)
                    {
                        if (_instance == null)
                            _instance = new ConnectedDevices();
                    }
                }
                return _instance;
            }
        }

        private ConnectedDevices()
        {
            IsDemoModeActive = false;
            Devices = new ObservableCollection<IDevice>();
            // Re-raises PropertyChanged for Devices on every add or clear, so bindings to the
            // property refresh as well as bindings to the collection.
            Devices.CollectionChanged += (sender, args) => OnPropertyChanged(nameof(Devices));

            _userSystem = new Garviza.IO.UserSystem.WindowsPCUserSystem();

            // The finder is built over the same user-system instance whose port flags and priority
            // list this class writes.
            _deviceFinder = new FindDevices(_userSystem);

            _userSystem.ComPortsChanged += (sender, args) =>
            {
                Logger.Debug("Com Ports changed");
                // While a connection is communicating, a port change is ignored completely: no
                // event is raised, no rebuild happens and Devices is not cleared under the active
                // session.
                if (Services.DeviceConnections.Instance.IsCommunicating) return;
                ComPortsChangedEvent?.Invoke(sender, args);
                UpdateComPortStatesAndStartNewSearch();
            };

            _deviceFinder.SearchedAndNoDeviceFound += (sender, args) =>
            {
                Logger.Debug("Searched and no device found");
                // Clearing removes devices left from an earlier search, so a search with no result
                // leaves an empty list.
                Devices.Clear();
                NoDevicesFoundEvent?.Invoke(this, null);
            };

            _deviceFinder.PortStateChanged += (portName, state) =>
            {
                Logger.Debug($"{portName} changed to {state}");
                // Matches by port name. States other than the three handled leave PortSearch
                // unchanged, but PortsStateChangedEvent is raised either way.
                foreach (ComPortSearchDeviceStatus port in ComPortsSearchState)
                {
                    if (port.PortName != portName) continue;
                    switch (state)
                    {
                        case State.Stopping:
                            port.PortSearch = Search.IsStopped;
                            break;
                        case State.DeviceFound:
                            port.PortSearch = Search.FoundDevice;
                            break;
                        case State.NoDeviceFound:
                            port.PortSearch = Search.FoundNoDevice;
                            break;
                    }
                }

                PortsStateChangedEvent?.Invoke(this, null);
            };

            _deviceFinder.FoundDevicesOnPort += (portName, devices) =>
            {
                foreach (ComPortSearchDeviceStatus port in ComPortsSearchState)
                {
                    if (port.PortName != portName) continue;
                    // Unknown class or group falls back to GetInfo(0, 0). The display name prefers
                    // the first non-converter entry, so a port with only a converter is still
                    // named after it. With an empty device list the name becomes null.
                    var nameList = devices.Select(x => DeviceInfo.GetInfo(x) ?? DeviceInfo.GetInfo(0, 0)).ToList();
                    var deviceInfo = nameList.FirstOrDefault(x => x != null && !DeviceTypes.IsConverter(x.DeviceType)) ?? nameList.FirstOrDefault();
                    port.LastKnownDeviceName = deviceInfo?.Name;
                }

                PortsStateChangedEvent?.Invoke(this, null);

                // Builds entities for every library device currently mapped to this port. The Id
                // check stops repeated reports for the same port from adding duplicates.
                foreach (var foundDevice in _userSystem.ConnectedDevices.Where(x => x.Value.ComName == portName))
                {
                    var device = BuildGarvizaDevice(foundDevice.Value);

                    if (Devices.All(x => x.Id != device.Id))
                    {
                        Devices.Add(device);
                    }

                    Logger.Debug(
                        $"Found device: Id: {device.Id} | Type: {device.DeviceInfo.DeviceType} | Class, Group: {device.DeviceInfo.Class}, {device.DeviceInfo.Group} | Name: {device.DeviceInfo.Name}");                   
                }
                
                // Auto-selection happens only while nothing is selected: the first supported
                // non-converter device decides the port. If its interface is not a SerialPort,
                // newPortName is null and SelectComPort clears the selection instead.
                var foundGarvizaDevice = Devices.FirstOrDefault(x => x.IsSupported && !DeviceTypes.IsConverter(x.DeviceInfo.DeviceType));
                if (SelectedDevice == null && foundGarvizaDevice != null)
                {
                    var sp = foundGarvizaDevice?.Communication?.Interface as SerialPort;
                    var newPortName = sp?.PortName;
                    SelectComPort(newPortName);
                    DevicesFoundEvent?.Invoke(this, Devices);
                }
            };

            _deviceFinder.SearchedAndDeviceFound += (sender, args) =>
            {
                Logger.Debug("Searched and device found");
                // Returns at once if a port is already selected, so finishing a search keeps an
                // earlier choice.
                SelectBestComPort();
                DevicesFoundEvent?.Invoke(this, Devices);
            };
        }

        /// <summary>
        /// IoT device types get the fixed address 254 instead of the reported address. The Id is
        /// generated from the info and the serial number. IsSupported comes from whether the type
        /// is listed in Globals.SupportedDeviceTypes.
        /// </summary>
        private MitaTix.Shared.Entities.Device.Device BuildGarvizaDevice(Device foundDevice)
        {
            var info = DeviceInfo.GetInfo(foundDevice.DeviceClass, foundDevice.DeviceGroup) ??
                       DeviceInfo.GetInfo(0, 0);
            var address = DeviceTypes.IsIotDevice(info.DeviceType) ? (byte)254 : foundDevice.Address;

            var device = new MitaTix.Shared.Entities.Device.Device(
                DeviceHelper.GenerateUniqueSerialNumber(info, foundDevice.SerialNumber.ToString(), string.Empty), 
                info,
                new SerialDatasuiteCommunication(foundDevice.GarvizaCom.Com.Interface as SerialPort),
                Globals.SupportedDeviceTypes.Contains(info.DeviceType))
            {
                Address = address
            };

            return device;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handlers receive the live Devices collection itself, so later clears and adds are
        /// visible to them.
        /// </summary>
        public event EventHandler<ObservableCollection<IDevice>> DevicesFoundEvent;
        public event EventHandler NoDevicesFoundEvent;
        public event EventHandler StartedSearchEvent;
        public event EventHandler ComPortsChangedEvent;
        public event EventHandler PortsStateChangedEvent;
        public event EventHandler SelectedDeviceChanged;

        #endregion

        #region Properties

        private IDevice _selectedDevice;

        public IDevice SelectedDevice
        {
            get => _selectedDevice;
            private set
            {
                // The setter raises PropertyChanged only on an actual change. SelectComPort raises
                // it again afterwards regardless.
                if (Equals(_selectedDevice, value)) return;
                _selectedDevice = value;
                OnPropertyChanged();
            }
        }

        private IDevice _selectedConverter;

        public IDevice SelectedConverter
        {
            get => _selectedConverter;
            private set
            {
                if (Equals(_selectedConverter, value)) return;
                _selectedConverter = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ComPortSearchDeviceStatus> _comPortSearchState;

        /// <summary>
        /// Replaced wholesale on each rebuild, so bindings must watch this property rather than the
        /// old collection.
        /// </summary>
        public ObservableCollection<ComPortSearchDeviceStatus> ComPortsSearchState
        {
            get => _comPortSearchState;
            set
            {
                if (Equals(_comPortSearchState, value)) return;
                _comPortSearchState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only and never replaced, only cleared and refilled, so the CollectionChanged handler
        /// attached in the constructor stays attached.
        /// </summary>
        public ObservableCollection<IDevice> Devices { get; }

        private bool _isDemoModeActive;

        public bool IsDemoModeActive
        {
            get => _isDemoModeActive;
            private set
            {
                if (_isDemoModeActive == value) return;
                _isDemoModeActive = value;
                OnPropertyChanged();
            }
        }

        private DeviceType _demoDeviceType;

        private DeviceType DemoDeviceType
        {
            get => _demoDeviceType;
            set
            {
                if (_demoDeviceType == value) return;
                _demoDeviceType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting a port re-derives the selected device and converter from Devices by serial port
        /// name. The device is the first supported non-converter on that port, else any
        /// non-converter. The converter is the first converter there. Example: COM3 holds a
        /// converter and an unsupported logger, so SelectedDevice becomes the logger and
        /// SelectedConverter the converter.
        /// </summary>
        public ComPortSearchDeviceStatus SelectedComPort
        {
            get => _selectedComPort;
            private set
            {
                if (Equals(_selectedComPort, value)) return;
                _selectedComPort = value;
                OnPropertyChanged();
                SelectedDevice = Devices.FirstOrDefault(x => x.IsSupported && !DeviceTypes.IsConverter(x.DeviceInfo.DeviceType) && ((SerialPort)x.Communication.Interface)?.PortName == _selectedComPort?.PortName) ??
                                 Devices.FirstOrDefault(x => !DeviceTypes.IsConverter(x.DeviceInfo.DeviceType) && ((SerialPort)x.Communication.Interface)?.PortName == _selectedComPort?.PortName);
                SelectedConverter = Devices.FirstOrDefault(x => DeviceTypes.IsConverter(x.DeviceInfo.DeviceType) && ((SerialPort)x.Communication.Interface)?.PortName == _selectedComPort?.PortName);
            }
        }

        /// <summary>
        /// Scratch field holding the lowercased description of the port currently being classified.
        /// </summary>
        private string _portDescription;

        private ComPortSearchDeviceStatus _selectedComPort;

        #endregion

        #region Public Methods

        /// <summary>
        /// A null or empty name clears the selection, and a name not in ComPortsSearchState also
        /// yields null through FirstOrDefault. All three notifications and SelectedDeviceChanged
        /// are raised every time, even when nothing changed.
        /// </summary>
        public void SelectComPort(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                SelectedComPort = null;
            }
            else
            {
                SelectedComPort = ComPortsSearchState.FirstOrDefault(port => port.PortName == portName);
            }

            OnPropertyChanged(nameof(SelectedComPort));
            OnPropertyChanged(nameof(SelectedDevice));
            OnPropertyChanged(nameof(SelectedConverter));
            SelectedDeviceChanged?.Invoke(this, null);
        }

        public void ClearSelectedComPort()
        {
            SelectComPort(null);
        }

        /// <summary>
        /// Fallback order: a supported non-converter, then any non-converter, then a converter. If
        /// none has a serial port name, SelectComPort(null) clears the selection and still raises
        /// the change events.
        /// </summary>
        public void SelectBestComPort()
        {
            if (SelectedComPort != null) return;
            var foundDevice = Devices.Where(x => x.IsSupported && !DeviceTypes.IsConverter(x.DeviceInfo.DeviceType));
            var hasDeviceOnly = Devices.Where(x => !DeviceTypes.IsConverter(x.DeviceInfo.DeviceType));
            var hasOnlyConverter = Devices.Where(x => DeviceTypes.IsConverter(x.DeviceInfo.DeviceType));

            var portName = (foundDevice.FirstOrDefault()?.Communication?.Interface as SerialPort)?.PortName;

            if (string.IsNullOrEmpty(portName))
            {
                portName = (hasDeviceOnly.FirstOrDefault()?.Communication?.Interface as SerialPort)?.PortName;
            }

            if (string.IsNullOrEmpty(portName))
            {
                portName = (hasOnlyConverter.FirstOrDefault()?.Communication?.Interface as SerialPort)?.PortName;
            }

            SelectComPort(portName);
        }

        /// <summary>
        /// Writes the single port's Yes/No flag into the user system and persists all flags under
        /// the shared lock.
        /// </summary>
        public void StoreSearchCommand(ComPortSearchDeviceStatus s)
        {
            lock (UserSystemListLock)
            {
                _userSystem.PortSearchStates[s.PortName] = s.SearchCommand == CommandOption.Yes;
                _userSystem.StorePortSearchStates();
            }
        }

        /// <summary>
        /// The single-port variant goes straight to the finder. It does not rebuild port states,
        /// clear Devices or check demo mode.
        /// </summary>
        public void StartSearchForConnectedDevices(string portName)
        {
            StartedSearchEvent?.Invoke(this, EventArgs.Empty);
            
            lock (UserSystemListLock)
            {
                _deviceFinder.StartSearchForConnectedDevices(portName);
            }
        }

        /// <summary>
        /// The full search goes through UpdateComPortStatesAndStartNewSearch, so demo mode is
        /// respected.
        /// </summary>
        public void StartSearchForConnectedDevices()
        {
            StartedSearchEvent?.Invoke(this, EventArgs.Empty);
            
            lock (UserSystemListLock)
            {
                UpdateComPortStatesAndStartNewSearch();
            }
        }

        public void StopSearchForConnectedDevicesOnPort(string portName)
        {
            Logger.Debug($"Stopped search for com ports and devices");
            lock (UserSystemListLock)
            {
                _deviceFinder.StopSearchForConnectedDevicesOnPort(portName);
            }
        }

        /// <summary>
        /// DemoDeviceType is set before the search so SelectDemoDevice builds the requested type.
        /// The explicit notification fires even if demo mode was already on.
        /// </summary>
        public void ActivateDemoMode(DeviceType deviceType = DeviceType.LeoRecord)
        {
            Logger.Info($"Demo mode activated with device type {deviceType}");
            DemoDeviceType = deviceType;
            IsDemoModeActive = true;

            OnPropertyChanged(nameof(IsDemoModeActive));

            StartSearchForConnectedDevices();
        }

        /// <summary>
        /// Clearing SelectedDevice first means reactivating demo mode later rebuilds the demo
        /// device instead of taking the early return in SelectDemoDevice.
        /// </summary>
        public void DeactivateDemoMode()
        {
            Logger.Info($"Demo mode deactivated");
            IsDemoModeActive = false;
            SelectedDevice = null;

            OnPropertyChanged(nameof(IsDemoModeActive));

            StartSearchForConnectedDevices();
        }

        /// <summary>
        /// The status objects are built fresh on each rebuild, so whether the old selection
        /// survives depends on how ComPortSearchDeviceStatus compares in Contains. The priority
        /// list is pushed to the user system only after the new state exists.
        /// </summary>
        private void UpdateComPortStates()
        {
            ComPortsSearchState = UpdateComPortsSearchState();
            if (!ComPortsSearchState.Contains(SelectedComPort))
            {
                ClearSelectedComPort();
            }

            PortsStateChangedEvent?.Invoke(this, null);
            _userSystem.ComPortPriority = UpdateComPortPriority();
        }

        private void UpdateComPortStatesAndStartNewSearch()
        {
            // In demo mode no hardware search runs, and port states and Devices are left untouched
            // apart from the demo device handling.
            if (IsDemoModeActive)
            {
                SelectDemoDevice();
            }
            else
            {
                Logger.Debug("Started search for com ports and devices");
                UpdateComPortStates();
                // Devices is cleared before searching, so the list afterwards holds only results
                // from this run.
                Devices.Clear();
                _deviceFinder.StartSearchForConnectedDevices(true);
            }
        }

        /// <summary>
        /// Copies each port's search flag, name and priority into the library's priority list, one
        /// entry per port in the current state.
        /// </summary>
        private List<Garviza.IO.UserSystem.ComPortSearchPriority> UpdateComPortPriority()
        {
            var comPortPriority = new List<Garviza.IO.UserSystem.ComPortSearchPriority>();
            comPortPriority.AddRange(ComPortsSearchState.Select(port => new Garviza.IO.UserSystem.ComPortSearchPriority
            {
                HasToBeSearched = port.SearchCommand == CommandOption.Yes,
                PortName = port.PortName,
                PriorityNumber = port.Priority
            }));
            return comPortPriority;
        }


        /// <summary>
        /// Ports without a stored flag default to searching and get a true flag added, and all
        /// flags are saved at the end. The category comes from substrings of the lowercased
        /// description, tested in order, and the first match wins. Example: "USB Serial Port (VCP)"
        /// contains "vcp", so it becomes virtual with priority 2. The last known working port is
        /// then raised to priority 1.
        /// </summary>
        private ObservableCollection<ComPortSearchDeviceStatus> UpdateComPortsSearchState()
        {
            var state = new ObservableCollection<ComPortSearchDeviceStatus>();

            foreach (var port in _userSystem.ComPorts)
            {
                var status = new ComPortSearchDeviceStatus { PortName = port.Name };

                if (_userSystem.PortSearchStates.ContainsKey(port.Name))
                {
                    status.SearchCommand = _userSystem.PortSearchStates[port.Name] ? CommandOption.Yes : CommandOption.No;
                    status.PortSearch = status.SearchCommand == CommandOption.Yes ? Search.IsSearching : Search.IsStopped;
                }
                else
                {
                    status.PortSearch = Search.IsSearching;
                    status.SearchCommand = CommandOption.Yes;
                    _userSystem.PortSearchStates.Add(port.Name, true);
                }

                _portDescription = port.Description.ToLower();

                if (_portDescription.Contains("vcp") || _portDescription.Contains("vspe"))
                {
                    status.Category = VirtualComPortsCategoryText;
                    status.Priority = 2;
                } 
                else if (_portDescription.Contains("serial"))
                {
                    status.Category = SerialComPortsCategoryText;
                    status.Priority = 3;
                }
                else if ((_portDescription.Contains("btport") ||
                           _portDescription.Contains("bt port")) ||
                           _portDescription.Contains("bthmodem"))
                {
                    status.Category = BluetoothPortsCategoryText;
                    status.Priority = 4;
                }
                else
                {
                    status.Category = UnknownPortsCategoryText;
                    status.Priority = 5;
                }

                if (status.PortName == _userSystem.LastKnownWorkingPort)
                {
                    status.Priority = 1;
                }

                state.Add(status);
            }

            _userSystem.StorePortSearchStates();

            return state;
        }

        /// <summary>
        /// If the selected device is already a demo device of the requested type, only
        /// DevicesFoundEvent is re-raised. Otherwise Devices is cleared and one demo device is
        /// built from a memory file chosen by type, and types without their own case use the
        /// LeoRecord memory file.
        /// </summary>
        private void SelectDemoDevice()
        {
            var info = DeviceInfo.GetDevices().FirstOrDefault(x => x.DeviceType == DemoDeviceType);

            // With no info for the type, the method returns without touching Devices or raising
            // events.
            if (info == null) return;

            const string demoPatternName = "DEMODevice";

            if (SelectedDevice?.Id?.Contains(demoPatternName) == true && SelectedDevice?.DeviceInfo?.DeviceType == DemoDeviceType)
            {
                DevicesFoundEvent?.Invoke(this, Devices);
                return;
            }

            Devices.Clear();

            // Directory.GetFiles throws if the folder is absent. A missing memory file gives
            // FirstOrDefault a null path that is passed on to DemoDevice.
            var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "DemoDeviceMemory"));
            MitaTix.Shared.Entities.Communication.ICommunication demoComm;

            switch (DemoDeviceType)
            {
                case DeviceType.LeoRecord:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO LEO Record", files.FirstOrDefault(x => x.Contains("DemoLeoRecordMemory.txt")));
                    break;
                case DeviceType.DCX22:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO DCX", files.FirstOrDefault(x => x.Contains("DemoDCX22Memory.txt")));
                    break;
                case DeviceType.ADT1:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO ADT1", files.FirstOrDefault(x => x.Contains("DemoADT1Memory.txt")));
                    break;
                case DeviceType.GSM2:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO GSM-2", files.FirstOrDefault(x => x.Contains("DemoGSM2Memory.txt")));
                    break;
                case DeviceType.ARC1:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO ARC1", files.FirstOrDefault(x => x.Contains("DemoARC1Memory.txt")));
                    break;
                case DeviceType.Leo5:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO LEO 5", files.FirstOrDefault(x => x.Contains("DemoLeo5Memory.txt")));
                    break;
                default:
                    demoComm = new MitaTix.Shared.Entities.Communication.DemoDevices.DemoDevice("DEMO Device", files.FirstOrDefault(x => x.Contains("DemoLeoRecordMemory.txt")));
                    break;
            }
            
            // Example: class 5 and group 2 give "REC-5.2-DEMODevice". The pattern suffix is what
            // the early-return check looks for.
            var id = $"REC-{info.Class}.{info.Group}-{demoPatternName}";

            // Marked supported regardless of Globals.SupportedDeviceTypes, so
            // SelectedComPort-style filters would accept it.
            var device = new MitaTix.Shared.Entities.Device.Device(id, info, demoComm, isSupported: true);
            Devices.Add(device);
            SelectedDevice = device;
            DevicesFoundEvent?.Invoke(this, Devices);
            SelectedDeviceChanged?.Invoke(this, null);
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when a setter calls
        /// OnPropertyChanged() without an argument.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
