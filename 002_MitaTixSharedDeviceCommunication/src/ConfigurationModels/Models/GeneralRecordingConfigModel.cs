/*
 * Edits a device's general recording settings: memory mode, start date, which channels record, and
 * whether recording starts immediately, at the start date, or stops. ReadAttributesFromDevice
 * keeps the device values in _read* fields and starts a one-second timer that advances
 * ComputerTime. ResetAttributes copies the snapshot into the editable properties, using cloned
 * channels. IsDirty compares the editable values against the snapshot, and
 * SaveChangedAttributesToDevice writes memory mode and channels before starting, scheduling or
 * stopping measurement. ComputerTime is shared between the timer thread and UpdateComputerTime
 * under _clockLock, and Dispose stops the timer.
 */
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    public class GeneralRecordingConfigModel : ConfigModel, IUseComputerTime, IDisposable
    {
        private readonly IRecordingConfiguration _recordingConfiguration;
        private readonly IValidationErrorMessages _errorMessages;

        /// <summary>
        /// The _read* fields hold the last device read; ResetAttributes restores from them and
        /// IsDirty compares against them.
        /// </summary>
        private int _readMemoryMode;
        private DateTime _readStartDate;
        private ObservableCollection<AvailableRecordChannel> _readChannels;
        private int _memoryMode;
        private DateTime _startDate;
        private ObservableCollection<AvailableRecordChannel> _channels;
        private bool _startToRecordAtStartDate;
        private bool _startToRecordImmediately;
        /// <summary>
        /// Set back to true on every read and reset, bypassing the setter's notification.
        /// </summary>
        private bool _synchronizeTime;

        /// <summary>
        /// Created on each read, ticking once per second; disposed on the next read or by Dispose.
        /// </summary>
        private Timer _timer;
        private readonly object _clockLock = new object();
       
        public GeneralRecordingConfigModel(ILogger logger, IRecordingConfiguration recordingConfiguration, IValidationErrorMessages errorMessages)
            : base(logger)
        {
            _recordingConfiguration = recordingConfiguration;
            _errorMessages = errorMessages;
        }

        public GeneralRecordingConfigModel(ILogger logger, IDevice device, IRecordingConfiguration recordingConfiguration, IValidationErrorMessages errorMessages)
            : base(logger, device)
        {
            _recordingConfiguration = recordingConfiguration;
            _errorMessages = errorMessages;
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged("StartDate");
            }
        }

        public int MemoryMode
        {
            get { return _memoryMode; }
            set
            {
                _memoryMode = value;
                OnPropertyChanged("MemoryMode");
            }
        }

        public ObservableCollection<AvailableRecordChannel> Channels
        {
            get { return _channels; }
            set
            {
                _channels = value;
                OnPropertyChanged("Channels");
            }
        }

        public bool SynchronizeTime
        {
            get { return _synchronizeTime; }
            set
            {
                _synchronizeTime = value; 
                OnPropertyChanged("SynchronizeTime");
            }
        }

        public bool StartToRecordImmediately
        {
            get { return _startToRecordImmediately; }
            set
            {
                _startToRecordImmediately = value;
                // Setting one start option to true clears the other, while setting one to false
                // leaves the other unchanged. For example, Immediately=true while AtStartDate=true
                // makes the AtStartDate setter store false, and its own check then fails, so the
                // calls do not loop.
                if (_startToRecordImmediately && StartToRecordAtStartDate) 
                { 
                    StartToRecordAtStartDate = false; 
                }
                
                OnPropertyChanged("StartToRecordImmediately");
            }
        }

        public bool StartToRecordAtStartDate
        {
            get { return _startToRecordAtStartDate; }
            set
            {
                _startToRecordAtStartDate = value;
                if (_startToRecordAtStartDate && StartToRecordImmediately) 
                { 
                    StartToRecordImmediately = false; 
                }
                OnPropertyChanged("StartToRecordAtStartDate");
            }
        }

        /// <summary>
        /// Device state from the last read; a start date only counts as a change when it differs
        /// from this.
        /// </summary>
        public bool IsPreparedToRecord { get; private set; }

        public DateTime ComputerTime { get; private set; }

        public override bool IsDirty
        {
            get
            {
                // Any StartToRecordImmediately counts as a change because it always triggers a
                // start. Channels.Single matches read channels to edited ones by name, so Channels
                // must hold each read channel exactly once, as ResetAttributes ensures by cloning.
                return HasLoaded &&
                       (_readMemoryMode != MemoryMode || _readStartDate != StartDate ||
                        StartToRecordImmediately || StartToRecordAtStartDate != IsPreparedToRecord ||
                        _readChannels.Any(x => Channels.Single(y => y.RecordChannelName == x.RecordChannelName).IsChannelActive != x.IsChannelActive));

            }
        }

        public void UpdateComputerTime(DateTime time)
        {
            // The timer keeps counting from the value set here.
            lock (_clockLock)
                ComputerTime = time;
        }

        /// <summary>
        /// Stops the computer clock; the page calls it when it is left.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
        }

        protected override void ReadAttributesFromDevice()
        {
            _synchronizeTime = true;
            // Starts at the default DateTime until UpdateComputerTime supplies a real time.
            ComputerTime = new DateTime();
            // Disposing the previous timer keeps repeated reads from stacking several one-second
            // timers.
            _timer?.Dispose();
            _timer = new Timer(TimerTick, null, 0, 1000);
            _readChannels = _recordingConfiguration.ReadAvailableAndActivRecordChannels(Device);
            _readMemoryMode = _recordingConfiguration.ReadMemoryMode(Device);
            _readStartDate = _recordingConfiguration.ReadRecordStartTime(Device);
            IsPreparedToRecord = _recordingConfiguration.IsPreparedToRecord(Device);
            // Goes through the setter, so a prepared device also clears StartToRecordImmediately.
            StartToRecordAtStartDate = IsPreparedToRecord;
        }

        protected override void SaveChangedAttributesToDevice()
        {
            // Memory mode and channels are written before any measurement state change.
            _recordingConfiguration.WriteMemoryMode(Device, MemoryMode);
            _recordingConfiguration.WriteChannelsForRecord(Device, Channels);

            if (StartToRecordImmediately)
            {
                _recordingConfiguration.StartMeasurement(Device);
            }
            else if (StartToRecordAtStartDate)
            {
                _recordingConfiguration.StartMeasurement(Device, StartDate);
                if (_synchronizeTime)
                {
                    // The device clock is set after scheduling the start and only while
                    // synchronizing, using the ticking ComputerTime.
                    _recordingConfiguration.WriteDeviceTime(Device, ComputerTime);
                }
            }
            else
            {
                _recordingConfiguration.StopMeasurement(Device);
                _recordingConfiguration.WriteRecordStartTimeNow(Device);
            }
        }

        protected override void Validate()
        {
            List<string> errors;
            // Reuses and clears the existing error list so that stale errors vanish; a null
            // Channels produces no error.
            if (!ValidationErrors.TryGetValue("Channels", out errors))
            {
                errors = new List<string>();
            }
            else
            {
                errors.Clear();
            }
            
            if (Channels != null && !Channels.Any(x => x.IsChannelActive))

            {
                errors.Add(_errorMessages.ActivateAtLeastOneChannel);
            }

            ValidationErrors["Channels"] = errors;
            RaiseErrorsChanged("Channels");
        }

        protected override void ResetAttributes()
        {
            MemoryMode = _readMemoryMode;
            // Clones keep edits away from _readChannels, which IsDirty compares against.
            Channels = new ObservableCollection<AvailableRecordChannel>(_readChannels.Select(x => x.Clone()));

            foreach (var availableRecordChannel in Channels)
            {
                // Subscribing to each clone lets a channel toggle refresh Channels and IsDirty.
                availableRecordChannel.PropertyChanged += ChangedChannel;
            }

            StartDate = _readStartDate;
            StartToRecordAtStartDate = IsPreparedToRecord;
            // Runs after AtStartDate is set, so Immediately always ends up false after a reset.
            StartToRecordImmediately = false;
            _synchronizeTime = true;
        }

        private void ChangedChannel(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Channels");
            OnPropertyChanged("IsDirty");
        }

        protected override void PropertyChangedAllAttributes()
        {
            OnPropertyChanged("MemoryMode");
            OnPropertyChanged("Channels");
            OnPropertyChanged("StartDate");
            OnPropertyChanged("StartToRecordAtStartDate");
            OnPropertyChanged("StartToRecordImmediately");
            OnPropertyChanged("SynchronizeTime");
            OnPropertyChanged("ComputerTime");
            OnPropertyChanged("IsDirty");
        }

        private void TimerTick(object state)
        {
            // Adds one second per tick. This assumes ticks are never skipped or delayed.
            // The lock keeps a tick from overwriting a time that UpdateComputerTime sets meanwhile.
            lock (_clockLock)
                ComputerTime = ComputerTime.AddSeconds(1);
            // Runs on a thread-pool thread every second and raises every property, IsDirty
            // included.
            PropertyChangedAllAttributes();
        }
    }
}
