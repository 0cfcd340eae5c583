/*
 * Holds the displayed state of one device detected on a port, for binding to the UI through
 * INotifyPropertyChanged. Each setter compares the new value with the stored one and returns early
 * when they are equal; otherwise it stores the value and raises PropertyChanged for the property
 * and for every computed property that reads it. Computed properties such as Name, PicturePath,
 * ProductUrl and BatteryLevelText get their values from Device's DeviceInfo and the DeviceTypes
 * lookup tables. Assigning DeviceTime also takes a fresh ComputerTime, which feeds the clock
 * comparison shown by ComputerTimeText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Datasuite.Annotations;
using Datasuite.ObservableDictionary;
using Datasuite.Properties;
using MitaTix.Shared.DeviceCommunication;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.Localization;
using ReadDeviceStatus = MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;

namespace Datasuite.Models
{
    /// <summary>
    /// Instance of a device detected on a port
    /// May or may not have its device record content loaded (3-backup levels)
    /// </summary>
    public class ConnectedDevice : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public ConnectedDevice(IDevice device)
        {
            // The dictionary is created empty so that AvailableChannels is never null between
            // construction and any later replacement.
            AvailableChannels = new ObservableDictionary<ChannelType, ChannelValue>();
            Device = device;
        }

        private IDevice _device;

        /// <summary>
        /// The loaded device model from the MitaTix.DeviceCommunication library
        /// </summary>
        public IDevice Device
        {
            get => _device;
            set
            {
                // The static Equals handles nulls on either side and, unless the device type
                // overrides Equals, compares references, so assigning the same instance again
                // raises nothing.
                if (Equals(_device, value)) return;
                _device = value;
                // Every property announced here reads Device, so bindings must reread them when
                // the device changes; a new property derived from Device needs its own line in
                // this list.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(PicturePath));
                OnPropertyChanged(nameof(ProductUrl));
                OnPropertyChanged(nameof(IsConverter));
                OnPropertyChanged(nameof(IsIotDevice));
                OnPropertyChanged(nameof(HasPeakMode));
                OnPropertyChanged(nameof(BatteryLevelText));
                OnPropertyChanged(nameof(Device));
            }
        }

        /// <summary>
        /// The name of the device container in the MitaTix.DeviceCommunication library
        /// </summary>
        public string Name => Device?.DeviceInfo?.Name ?? string.Empty;

        /// <summary>
        /// Returns the "Assets/BringYourLogo" logo source or null
        /// </summary>
        public string LogoSource =>
            !File.Exists(Globals.LogoPath) ? null : Globals.LogoPath;

        /// <summary>
        /// Returns the product logo or the "Assets/BringYourLogo" logo source or null
        /// </summary>
        public string PicturePath => !(Device is null) && DeviceTypes.PictureFileName.ContainsKey(Device.DeviceInfo.DeviceType) ? Path.Combine("..\\Resources\\Devices\\", DeviceTypes.PictureFileName[Device.DeviceInfo.DeviceType]) : LogoSource;

        /// <summary>
        /// Only the English product table is consulted; the result is null when there is no device
        /// or its type has no entry. Unlike Name, this reads Device.DeviceInfo without a null
        /// check, so it requires DeviceInfo to be set whenever Device is.
        /// </summary>
        public string ProductUrl => !(Device is null)
                                 && DeviceTypes.ProductUrl(DeviceTypes.languages.en)
                                               .ContainsKey(Device.DeviceInfo.DeviceType)
                                        ? DeviceTypes.ProductUrl(DeviceTypes.languages.en)[Device.DeviceInfo.DeviceType]
                                        : null;

        /// <summary>
        /// Both flags are false while Device is null; otherwise the classification comes from
        /// DeviceTypes for the device's type.
        /// </summary>
        public bool IsConverter => !(Device is null) && DeviceTypes.IsConverter(Device.DeviceInfo.DeviceType);
        public bool IsIotDevice => !(Device is null) && DeviceTypes.IsIotDevice(Device.DeviceInfo.DeviceType);

        private string _deviceId;

        public string DeviceId
        {
            get => _deviceId;
            set
            {
                // string.Equals is ordinal and case-sensitive, and two nulls count as equal, so
                // assigning null to an unset field raises nothing; the same check guards every
                // string setter in this class.
                if (string.Equals(_deviceId, value)) return;
                _deviceId = value;
                OnPropertyChanged(nameof(DeviceId));
            }
        }

        private string _range;

        public string Range
        {
            get => _range;
            set
            {
                if (string.Equals(_range, value)) return;
                _range = value;
                OnPropertyChanged(nameof(Range));
            }
        }

        private string _connectedAdress;

        public string ConnectedAdress
        {
            get => _connectedAdress;
            set
            {
                if (string.Equals(_connectedAdress, value)) return;
                _connectedAdress = value;
                OnPropertyChanged(nameof(ConnectedAdress));
            }
        }

        private string _connection;

        public string Connection
        {
            get => _connection;
            set
            {
                if (string.Equals(_connection, value)) return;
                _connection = value;
                OnPropertyChanged(nameof(Connection));
            }
        }

        private string _serialNumber;

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value)) return;
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Physical serial number
        /// </summary>
        private string _uniqueSerialNumber;

        /// <summary>
        /// Physical serial number
        /// </summary>
        public string UniqueSerialNumber
        {
            get => _uniqueSerialNumber;
            set
            {
                if (string.Equals(_uniqueSerialNumber, value)) return;
                _uniqueSerialNumber = value;
                OnPropertyChanged(nameof(UniqueSerialNumber));
            }
        }

        private string _deviceName;

        /// <summary>
        /// User-facing device name, may be the same as model name if none is defined
        /// </summary>
        public string DeviceName
        {
            get => _deviceName;
            set
            {
                if (string.Equals(_deviceName, value)) return;
                _deviceName = value;
                OnPropertyChanged(nameof(DeviceName));
            }
        }

        private string _deviceNotes;

        /// <summary>
        /// Free-form device note in the device
        /// </summary>
        public string DeviceNotes
        {
            get => _deviceNotes;
            set
            {
                if (string.Equals(_deviceNotes, value)) return;
                _deviceNotes = value;
                OnPropertyChanged(nameof(DeviceNotes));
            }
        }

        private string _deviceClass;

        /// <summary>
        /// Defined at production
        /// </summary>
        public string DeviceClass
        {
            get => _deviceClass;
            set
            {
                if (string.Equals(_deviceClass, value)) return;
                _deviceClass = value;
                // DeviceGroupAndClass is built from this value, so its binding is refreshed before
                // DeviceClass itself is announced.
                OnPropertyChanged(nameof(DeviceGroupAndClass));
                OnPropertyChanged(nameof(DeviceClass));
            }
        }

        private string _deviceGroup;

        /// <summary>
        /// Defined at production
        /// </summary>
        public string DeviceGroup
        {
            get => _deviceGroup;
            set
            {
                if (string.Equals(_deviceGroup, value)) return;
                _deviceGroup = value;
                OnPropertyChanged(nameof(DeviceGroupAndClass));
                OnPropertyChanged(nameof(DeviceGroup));
            }
        }

        /// <summary>
        /// Null parts concatenate as empty strings: class "A" with no group gives "A.", and with
        /// neither set the result is ".".
        /// </summary>
        public string DeviceGroupAndClass => DeviceClass + "." + DeviceGroup;

        private string _deviceFirmwareVersion;

        public string DeviceFirmwareVersion
        {
            get => _deviceFirmwareVersion;
            set
            {
                if (string.Equals(_deviceFirmwareVersion, value)) return;
                _deviceFirmwareVersion = value;
                OnPropertyChanged(nameof(DeviceFirmwareVersion));
            }
        }

        private string _currentDeviceType;

        /// <summary>
        /// Matching the enum MitaTix.Shared.Entities.Localization.Unit
        /// </summary>
        public string CurrentDeviceType
        {
            get => _currentDeviceType;
            set
            {
                if (string.Equals(_currentDeviceType, value)) return;
                _currentDeviceType = value;
                OnPropertyChanged(nameof(CurrentDeviceType));
            }
        }


        /// <summary>
        /// The null-conditional stops the whole chain when Device is null, giving null, which never
        /// equals Leo5, so the result is false; a non-null Device with null DeviceInfo would throw
        /// here.
        /// </summary>
        public bool HasPeakMode => Device?.DeviceInfo.DeviceType == DeviceType.Leo5;

        private bool _isInPeak;

        public bool IsInPeak
        {
            get => _isInPeak;
            set
            {
                if (_isInPeak == value) return;
                _isInPeak = value;
                OnPropertyChanged(nameof(IsInPeak));
            }
        }

        /// <summary>
        /// Both recording flags are read from RecordingStatus, whose setter announces them, so they
        /// never need to be set directly.
        /// </summary>
        public bool IsRecording => RecordingStatus == ReadDeviceStatus.RecordingStatus.Recording;

        /// <summary>
        /// True for either waiting state, so a device waiting for an event or for its start time
        /// both count as prepared.
        /// </summary>
        public bool IsPreparedToRecord => RecordingStatus == ReadDeviceStatus.RecordingStatus.WaitingForEvent ||
                                          RecordingStatus == ReadDeviceStatus.RecordingStatus.WaitingForStartTime;

        /// <summary>
        /// The backing field _recordingStatus is declared further down, next to _deviceTime.
        /// </summary>
        public ReadDeviceStatus.RecordingStatus RecordingStatus
        {
            get => _recordingStatus;
            set
            {
                if (_recordingStatus == value) return;
                _recordingStatus = value;
                OnPropertyChanged(nameof(IsRecording));
                OnPropertyChanged(nameof(IsPreparedToRecord));
                OnPropertyChanged(nameof(RecordingStatus));
            }
        }

        private bool _isEndlessRecording;

        public bool IsEndlessRecording
        {
            get => _isEndlessRecording;
            set
            {
                if (_isEndlessRecording == value) return;
                _isEndlessRecording = value;
                // Endless recording changes the suffix of both memory texts, so both bindings are
                // refreshed along with the flag.
                OnPropertyChanged(nameof(UsedMemoryText));
                OnPropertyChanged(nameof(LastUsedMemoryText));
                OnPropertyChanged(nameof(IsEndlessRecording));
            }
        }

        private bool _isCharging;

        public bool IsCharging
        {
            get => _isCharging;
            set
            {
                if (_isCharging == value) return;
                _isCharging = value;
                OnPropertyChanged(nameof(BatteryLevelText));
                OnPropertyChanged(nameof(IsCharging));
            }
        }

        private bool _hasRecordError;

        public bool HasRecordError
        {
            get => _hasRecordError;
            set
            {
                if (_hasRecordError == value) return;
                _hasRecordError = value;
                OnPropertyChanged(nameof(HasRecordError));
            }
        }

        private string _usedMemory;

        /// <summary>
        /// Actually the remaining space as a percentage
        /// </summary>
        public string UsedMemory
        {
            get => _usedMemory;
            set
            {
                if (string.Equals(_usedMemory, value)) return;
                _usedMemory = value;
                OnPropertyChanged(nameof(UsedMemoryText));
                OnPropertyChanged(nameof(UsedMemory));
            }
        }

        /// <summary>
        /// With UsedMemory "40%" and endless recording on, the text is "40% (Continuous)"; a null
        /// UsedMemory concatenates as empty and gives " (Continuous)".
        /// </summary>
        public string UsedMemoryText =>
            IsEndlessRecording ? UsedMemory + " (Continuous)" : UsedMemory;

        private string _lastRecordUsedMemory;

        /// <summary>
        /// Actually the remaining space as a percentage
        /// </summary>
        public string LastRecordUsedMemory
        {
            get => _lastRecordUsedMemory;
            set
            {
                if (string.Equals(_lastRecordUsedMemory, value)) return;
                _lastRecordUsedMemory = value;
                OnPropertyChanged(nameof(LastUsedMemoryText));
                OnPropertyChanged(nameof(LastRecordUsedMemory));
            }
        }

        public string LastUsedMemoryText =>
            IsEndlessRecording ? LastRecordUsedMemory + " (Continuous)" : LastRecordUsedMemory;

        private int _batteryLevel;

        public int BatteryLevel
        {
            get => _batteryLevel;
            set
            {
                if (_batteryLevel == value) return;
                _batteryLevel = value;
                OnPropertyChanged(nameof(BatteryLevelText));
                OnPropertyChanged(nameof(BatteryLevel));
            }
        }

        private ObservableDictionary<ChannelType, ChannelValue> _availableChannels;

        /// <summary>
        /// Channel array dictionary keyed by channel types, with their channels model and current converted outputValue property 
        /// </summary>
        public ObservableDictionary<ChannelType, ChannelValue> AvailableChannels
        {
            get => _availableChannels;
            set
            {
                // Only replacing the dictionary instance raises AvailableChannels here; adding to
                // or changing entries in the current dictionary does not pass through this setter.
                if (Equals(_availableChannels, value)) return;
                _availableChannels = value;
                OnPropertyChanged(nameof(AvailableChannels));
            }
        }

        private List<string> _currentValues;

        /// <summary>
        /// List of channels with source and target keys
        /// </summary>
        public List<string> CurrentValues
        {
            get => _currentValues;
            set
            {
                // Reference comparison on the list: modifying the same List in place raises
                // nothing here, only assigning a different list does.
                if (Equals(_currentValues, value)) return;
                _currentValues = value;
                OnPropertyChanged(nameof(CurrentValues));
            }
        }


        /// <summary>
        /// Translates common battery level through the last recorded battery state value
        /// </summary>
        public string BatteryLevelText
        {
            get
            {
                // For LeoRecord the level is treated as a two-state value: 0 shows the low label
                // and any other number the good label, and IsCharging is ignored.
                if (Device?.DeviceInfo.DeviceType == DeviceType.LeoRecord)
                {
                    return BatteryLevel == 0 ? Resources.Label_BatteryLow : Resources.Label_BatteryGood;
                }
                else
                {
                    // For other types, 80 while charging gives "80% (Charging)", and 80 when not
                    // charging gives "80% " with a trailing space, because the empty string still
                    // follows the space.
                    return $"{BatteryLevel}% {(IsCharging ? "(Charging)" : "")}";
                }
            }
        }

        private DateTime _deviceTime;
        private ReadDeviceStatus.RecordingStatus _recordingStatus;

        /// <summary>
        /// Current device time
        /// </summary>
        public DateTime DeviceTime
        {
            get => _deviceTime;
            set
            {
                // When the value is unchanged, ComputerTime is also left untouched, so the
                // comparison keeps its earlier snapshot.
                if (DateTime.Equals(_deviceTime, value)) return;

                // Use the configured time zone or just the computer's if none is defined 
                var timeZoneId = Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();
                // Update the local utc when the device time gets updated
                ComputerTime = new DateTimeHelper(timeZoneId).LocalizeDateTime(DateTime.UtcNow);
                _deviceTime = value;
                // ComputerTime is assigned above before _deviceTime is stored, so the
                // notifications its setter raised were computed against the old device time;
                // raising them again here makes bindings read the text and difference with both
                // new values.
                OnPropertyChanged(nameof(ComputerTimeText));
                OnPropertyChanged(nameof(ComputerTimeDeviceTimeDiff));
                OnPropertyChanged(nameof(DeviceTime));
            }
        }

        private DateTime _computerTime;

        public DateTime ComputerTime
        {
            get => _computerTime;
            // The setter is private so that ComputerTime changes only as the snapshot taken in the
            // DeviceTime setter, which keeps the two readings paired.
            private set
            {
                if (DateTime.Equals(_computerTime, value)) return;
                _computerTime = value;
                OnPropertyChanged(nameof(ComputerTimeText));
                OnPropertyChanged(nameof(ComputerTimeDeviceTimeDiff));
                OnPropertyChanged(nameof(ComputerTime));
            }
        }

        public string ComputerTimeText
        {
            get
            {
                // The sign is "+" when the device time is at or before the computer time: device
                // 10:00:00 with computer 10:00:05 gives "+00:00:05", and device 10:00:03 with
                // computer 10:00:00 gives "-00:00:03".
                var comparison = DeviceTime.CompareTo(ComputerTime) <= 0 ? "+" : "-";
                // The "hh" specifier shows only the hours component of the TimeSpan, 00 to 23, so
                // whole days in the difference are not shown: a gap of 1 day and 2 hours displays
                // as "02:00:00".
                var computerTimeDiff = comparison + ComputerTimeDeviceTimeDiff.ToString(@"hh\:mm\:ss");
                return Resources.Label_LocalTime + $": {ComputerTime.ToString(CultureInfo.CurrentCulture)} ({computerTimeDiff})";
            }
        }

        public TimeSpan ComputerTimeDeviceTimeDiff
        {
            // Subtracting the earlier time from the later one always yields a non-negative span,
            // the size of the gap; its direction is carried only by the sign in ComputerTimeText.
            get => DeviceTime.CompareTo(ComputerTime) <= 0
                       ? ComputerTime.Subtract(DeviceTime)
                       : DeviceTime.Subtract(ComputerTime);
        }

        #region INotifyPropertyChanged

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller in this class passes nameof explicitly; CallerMemberName only fills in the
        /// calling member's name when the argument is left out. Being virtual, subclasses can
        /// override how notifications are raised.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
    }
}
