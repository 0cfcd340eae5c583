using System;
using System.Collections.Generic;
using System.ComponentModel;
using Datasuite.Properties;

namespace Datasuite.Models
{
    /// <summary>
    /// A class used for saving the search status of a given COM port
    /// And an optionally found device
    /// </summary>
    public class ComPortSearchDeviceStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Usually a bad idea in this era of programming, but otherwise the
        /// port search blocks everything fo a few seconds
        /// </summary>
        static Dictionary<Search, string> _portSearchTexts;
        private string _category;

        /// <summary>
        /// Every instance rebuilds the shared static table with the same texts, so later instances
        /// only replace it with equal content.
        /// </summary>
        public ComPortSearchDeviceStatus()
        {
            _portSearchTexts = new Dictionary<Search, string>
                                   {
                                       { Search.IsSearching, Resources.Enum_Searching },
                                       { Search.IsStopped, Resources.Enum_SearchStopped },
                                       { Search.FoundDevice, Resources.Enum_DeviceFound },
                                       { Search.FoundNoDevice, Resources.Enum_NoDeviceFound },
                                       { Search.FoundPortProblem, Resources.Enum_CannotConnectToPort }
                                   };
        }

        /// <summary>
        /// Category of the device, if the port has one
        /// Found via PnP or CommandMode
        /// </summary>
        public string Category
        {
            get => _category;
            set
            {
                // string.Equals treats two nulls as equal, so clearing an already null category
                // raises no event.
                if (string.Equals(_category, value)) return;
                _category = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Category)));
            }
        }

        private string _portName;
        /// <summary>
        /// Friendly name of the COM port
        /// </summary>
        public string PortName
        {
            get => _portName;
            set
            {
                if (string.Equals(_portName, value)) return;
                _portName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PortName)));
            }
        }

        private Search _portSearch;
        private string _lastKnownDeviceName;

        /// <summary>
        /// Whether we are searching this COM port, found nothing, or found a device
        /// </summary>
        public Search PortSearch
        {
            // The getter is private, so bindings cannot read the raw state. The UI reads it
            // through PortSearchText, IsDeviceFound and IsSearching instead.
            private get => _portSearch;
            set
            {
                if (_portSearch == value) return;
                _portSearch = value;
                // Each property derived from PortSearch must be notified here, or its binding
                // keeps showing the previous state.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PortSearchText)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDeviceFound)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSearching)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PortSearch)));
            }
        }

        /// <summary>
        /// Name of the device type found on this COM port
        /// </summary>
        public string LastKnownDeviceName
        {
            get => _lastKnownDeviceName;
            set
            {
                if (string.Equals(_lastKnownDeviceName, value)) return;
                _lastKnownDeviceName = value;
                // PortSearchText shows this name while a device is found, so a name change must
                // refresh the text as well.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PortSearchText)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastKnownDeviceName)));
            }
        }

        /// <summary>
        /// Readable statis of the search, what will be displayed in the UI
        /// </summary>
        public string PortSearchText
        {
            get
            {
                // The table is built on every read so that the FoundDevice entry picks up the
                // current LastKnownDeviceName. A null or empty name falls back to the generic
                // "device found" text.
                var portSearchTexts = new Dictionary<Search, string>
                                       {
                                           { Search.IsSearching, Resources.Enum_Searching },
                                           { Search.IsStopped, Resources.Enum_SearchStopped },
                                           { Search.FoundDevice, string.IsNullOrEmpty(LastKnownDeviceName) ? Resources.Enum_DeviceFound : LastKnownDeviceName },
                                           { Search.FoundNoDevice, Resources.Enum_NoDeviceFound },
                                           { Search.FoundPortProblem, Resources.Enum_CannotConnectToPort }
                                       };
                // Every Search value needs an entry above, otherwise the indexer throws
                // KeyNotFoundException.
                return portSearchTexts[PortSearch];
            }
        }

        /// <summary>
        /// If a device was found on this COM port
        /// </summary>
        public bool IsDeviceFound => PortSearch == Search.FoundDevice;

        /// <summary>
        /// If the port is still being searched
        /// </summary>
        public bool IsSearching => PortSearch == Search.IsSearching;

        private CommandOption _searchCommand;

        /// <summary>
        /// The model representing the individual communication command, used to identify the last used command
        /// </summary>
        public CommandOption SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (_searchCommand == value) return;
                _searchCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SearchCommand)));
            }
        }

        private int _priority;

        /// <summary>
        /// If multiple devices found, use this to select the one with greater Priority
        /// </summary>
        public int Priority
        {
            get => _priority;
            set
            {
                if (_priority == value) return;
                _priority = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Priority)));
            }
        }

        #region INotifyPropertyChanged

        /// <inheritdoc />
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read once by ?., so raising with no subscribers does nothing, and an
        /// unsubscribe between the check and the call cannot cause a null call.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

        #endregion
    }
}
