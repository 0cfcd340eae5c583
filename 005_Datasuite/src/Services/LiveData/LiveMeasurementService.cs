/*
 * Runs a live measurement on the selected device and keeps its readings in a DataRecord that is
 * written to a measurement file as it grows. Start reads the device's identity and clock into the
 * record header, then starts the device measurement, a save timer and the recording stopwatch.
 * Each reading that arrives is appended to the record body under RecordLock, and the first one of
 * a run triggers an immediate save. SaveMeasurement runs from the timer, on pause and on stop; it
 * regenerates the record id, writes a file under the new id and removes the file of the previous
 * id. Pause toggles between halting and resuming all of this, and Stop ends the run and disposes
 * the communication handler.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using Datasuite.Annotations;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.Models.DataRecord;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.LiveMeasurement;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.Entities.Channel;
using NLog;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Localization;
using Datasuite.Views.Navigation;
using ToastNotifications;

namespace Datasuite.Services.LiveData
{
    public class LiveMeasurementService : ILiveMeasurementService, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for every batch the device delivers, before the running check in ReceivedData, so
        /// listeners also see readings that are not stored.
        /// </summary>
        public event EventHandler<Measurements> DataReceived;

        public DataRecord Record
        {
            get => _record;
            set
            {
                // Assigning the same instance raises no notification, which is why ReceivedData
                // raises it by name after changing the body.
                if (Equals(_record, value)) return;
                _record = value;
                OnPropertyChanged();
            }
        }

        public bool IsRunning => _liveMeasurement.IsRunning;

        public bool IsPaused { get => _isPaused; private set { if (_isPaused == value) return; _isPaused = value; OnPropertyChanged(); } }

        public bool HasSaveFile { get => _hasSaveFile; private set { if (_hasSaveFile == value) return; _hasSaveFile = value; OnPropertyChanged(); } }

        /// <summary>
        /// Restarted by Start, stopped on pause and resumed on unpause, so time spent paused is not
        /// counted.
        /// </summary>
        public Stopwatch RecordingTimer { get; }

        public LiveMeasurementService(IMeasurementFileService measurementFileService, ILiveMeasurement liveMeasurement, IMapping<DataRecord, MeasurementFileFormat> mapper, IReadDeviceInfos readDeviceInfos, IChannelProvider channelProvider, INotificationService notificationService)
        {
            _liveMeasurement = liveMeasurement;
            _mapper = mapper;
            _readDeviceInfos = readDeviceInfos;
            _channelProvider = channelProvider;
            _notificationService = notificationService;
            // The subscription is made once here and is not removed in this class, so every later
            // Start reuses it.
            _liveMeasurement.DataReceived += ReceivedData;

            _measurementFileService = measurementFileService;

            // Gives Record a value before the first Start.
            Record = new DataRecord();
            RecordingTimer = new Stopwatch();
        }

        /// <summary>
        /// Both intervals are milliseconds, as they go into the millisecond argument of TimeSpan.
        /// BuildHeader must run before the private Start so the header and its id exist when the
        /// first save happens.
        /// </summary>
        public void Start(int measureInterval, int saveInterval, string recordName)
        {
            _measureInterval = measureInterval;
            _recordName = recordName;
            _saveInterval = saveInterval;
            Record = new DataRecord();
            BuildHeader();

            Start();
        }

        /// <summary>
        /// Continues into a supplied record: its body is kept, but BuildHeader replaces its header
        /// with fresh device data and a new id.
        /// </summary>
        public void Start(DataRecord record, int measureInterval, int saveInterval, string recordName)
        {
            _measureInterval = measureInterval;
            _recordName = recordName;
            _saveInterval = saveInterval;
            Record = record;
            BuildHeader();

            Start();
        }

        private void Start()
        {
            _communicationHandler = new CommunicationHandler(ViewTypes.LiveData);
            // Builds a new save timer with the current save interval; it is already running when
            // this returns.
            RestartTimers();

            RecordingTimer.Restart();
            _saveTimer.IsEnabled = true;
            IsPaused = false;

            // Sleep stays prevented while readings are collected; Pause and Stop allow it again.
            NativeMethods.PreventSleep();
            _liveMeasurement.Start(new TimeSpan(0, 0, 0, 0, _measureInterval), ConnectedDevices.Instance.SelectedDevice);

            // Reset so the first reading of this run saves at once instead of waiting a full save
            // interval.
            HasSaveFile = false;
            _firstSaveExecuted = false;

            Logger.Debug("Live Data started");
        }

        private void ReceivedData(object sender, Measurements measurements)
        {
            DataReceived?.Invoke(this, measurements);

            // Readings that arrive after the device measurement stopped, such as during a pause,
            // are passed on but not recorded.
            if (!_liveMeasurement.IsRunning) return;
            // The lock keeps appends out of the span in which SaveMeasurement updates the header
            // and maps the record.
            lock (RecordLock)
            {
                Record.Body.Add(new DataRecordMeasurePoint(measurements.Time, measurements.Values));
            }
            OnPropertyChanged(nameof(Record));
            // If this first write fails, HasSaveFile stays false; _firstSaveExecuted keeps every
            // later reading from retrying it, and the save timer retries instead.
            if (!HasSaveFile && !_firstSaveExecuted)
            {
                _firstSaveExecuted = true;
                SaveMeasurement();
            }
        }

        public void Pause()
        {
            // Each call flips the state, so the same method pauses and resumes.
            IsPaused = !IsPaused;

            if (IsPaused)
            {
                Logger.Debug("LiveData Paused");
                _saveTimer.Stop();
                NativeMethods.AllowSleep();
                _liveMeasurement.Stop();
                // Saving before the gap point is added writes the data up to the pause; the gap
                // point goes into the following save.
                SaveMeasurement();
                // A point of nulls, one per channel listed in the header and stamped at the pause
                // time, marks the break in the body and becomes LastMeasurementUTC at the next
                // save.
                var measurePoints = new double?[Record.Header.MeasurementDefinitionsInBody.Length];

                for (int i = 0; i < Record.Header.MeasurementDefinitionsInBody.Length; i++)
                {
                    measurePoints[i] = null;
                }

                Record.Body.Add(new DataRecordMeasurePoint(DateTime.UtcNow, measurePoints));
                RecordingTimer.Stop();
            }
            else
            {
                Logger.Debug("LiveData unpaused");
                NativeMethods.PreventSleep();
                // Resumes with the stored interval on whichever device is selected at this moment.
                _liveMeasurement.Start(new TimeSpan(0, 0, 0, 0, _measureInterval), ConnectedDevices.Instance.SelectedDevice);
                RecordingTimer.Start();
                _saveTimer.Start();
            }
        }

        public void Stop()
        {
            // Needs a prior Start, which creates the communication handler disposed below.
            // IsPaused is cleared so a run can be ended from the paused state, and the final save
            // writes everything collected.
            NativeMethods.AllowSleep();
            _liveMeasurement.Stop();
            _saveTimer.IsEnabled = false;
            IsPaused = false;
            SaveMeasurement();
            _communicationHandler.Dispose();
            Logger.Debug("LiveData Finished");
        }

        private void RestartTimers()
        {
            // The tick handler runs SaveMeasurement every save interval while this timer is
            // enabled.
            _saveTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, _saveInterval)
            };

            _saveTimer.Start();
            _saveTimer.Tick += (o, s) => SaveMeasurement();
        }

        /// <summary>
        /// Each save writes the whole record under a newly generated id and then removes the file
        /// of the id before it. Example: BuildHeader sets id A; the first save regenerates B,
        /// writes B, finds HasSaveFile false, sets it and returns without removing anything, since
        /// no file A was written; the next save goes from B to C, writes C and removes B.
        /// </summary>
        public void SaveMeasurement()
        {
            Logger.Debug("Started to save LiveData to File");

            MeasurementFileFormat fileFormat;
            string recordId;

            lock (RecordLock)
            {
                // Taken before UpdateHeader changes it, so it names the file from the last save.
                recordId = Record.Header.RecordId;
                UpdateHeader();
                fileFormat = _mapper.Map(Record);
            }

            // When regeneration yields the same id as before, the method returns without writing
            // or removing a file.
            if (Record.Header.RecordId == recordId) return;

            try
            {
                _measurementFileService.WriteToFile(fileFormat);
            }
            catch (IOException e)
            {
                Logger.Error(e, "Exception while writing live data measurement");
                _notificationService.ShowError(Resources.Notification_ErrorWhileWritingMeasurementToFile);
                // The id of the file last written comes back, so the next save removes that file.
                Record.Header.RecordId = recordId;
                return;
            }

            Logger.Debug("Finished to save LiveData to File");


            // An empty old id or no earlier save file means there is no previous file to delete;
            // the first successful write only sets HasSaveFile.
            if (string.IsNullOrEmpty(recordId) || !HasSaveFile)
            {
                if (!HasSaveFile)
                {
                    HasSaveFile = true;
                }

                return;
            }

            // A failed removal is only logged, because the new file is already written.
            try
            {
                _measurementFileService.RemoveFile(recordId);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Couldn't delete Record savefile. Record ID: {recordId}");
            }
        }

        private void BuildHeader()
        {

            var device = ConnectedDevices.Instance.SelectedDevice;
            // The communication is opened with this service as owner and is closed again once the
            // header values are read, also when a read fails.
            device.Communication.open(this);
            try
            {
                var deviceTime = _readDeviceInfos.ReadDeviceTime(device);
                var utcTime = DateTime.UtcNow;
                RemoteTransmissionUnitInfo info = null;


                // Only IoT devices get transmission unit info, and only when a connection type id
                // comes back; otherwise it stays null.
                if (DeviceTypes.IsIotDevice(device.DeviceInfo.DeviceType))
                {
                    var tmp = _channelProvider.GetConnectionTypeId(device);

                    if (tmp.HasValue)
                    {
                        info = new RemoteTransmissionUnitInfo
                        {
                            ConnectionTypeId = tmp.Value
                        };
                    }
                }

                // Channel types of None are dropped and the rest stored as ints; the length of
                // this array sizes the gap point that Pause appends.
                Record.Header = new DataRecordHeader
                {
                    MeasurementDefinitionsInBody = ConnectedDevices.Instance.SelectedDevice.DeviceInfo.PhysicalChannelTypes
                        .Where(x => ChannelType.None != x).Select(x => (int) x).ToArray(),
                    UniqueSerialNumber = _readDeviceInfos.ReadUniqueSerialNumber(device),
                    SerialNumber = _readDeviceInfos.ReadSerialNumber(device),
                    DeviceName = _readDeviceInfos.ReadDeviceName(device),
                    DeviceType = _readDeviceInfos.ReadDeviceType(device),
                    CreationDateTimeUTC = utcTime,
                    CreationDateTimeDeviceTime = deviceTime,
                    IanaTimeZoneName = Settings.Default.IanaTimeZoneName ??
                                       DateTimeHelper.GetLocalSystemIanaTimeZoneName(),
                    FirstMeasurementUTC = DateTime.UtcNow,
                    LastMeasurementUTC = DateTime.UtcNow,
                    CreationOrigin = Origin.KolibriDesktopLiveMeasurement,
                    CustomAttributes = new DataRecordCustomAttributes
                    {
                        RecordName = _recordName
                    },
                    RemoteTransmissionUnitInfo = info
                };
            }
            finally
            {
                device.Communication.close(this);
            }

            // Generated once the whole header is set; UpdateHeader regenerates it on every save.
            Record.Header.RecordId = MeasurementFileFormatHelper.GenerateRecordId(Record.Header);
        }

        private void UpdateHeader()
        {
            // With an empty body both times fall back to now, so a save before any reading still
            // has header times.
            Record.Header.FirstMeasurementUTC = Record.Body.FirstOrDefault()?.Time ?? DateTime.UtcNow;
            Record.Header.LastMeasurementUTC = Record.Body.LastOrDefault()?.Time ?? DateTime.UtcNow;
            Record.Header.RecordId = MeasurementFileFormatHelper.GenerateRecordId(Record.Header);
        }

        #region privates

        private readonly IMeasurementFileService _measurementFileService;
        private readonly ILiveMeasurement _liveMeasurement;
        private readonly IMapping<DataRecord, MeasurementFileFormat> _mapper;
        private readonly IReadDeviceInfos _readDeviceInfos;
        private readonly IChannelProvider _channelProvider;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Replaced on every Start; Pause and Stop act on the current one.
        /// </summary>
        private DispatcherTimer _saveTimer;
        /// <summary>
        /// Milliseconds, kept for resuming after a pause.
        /// </summary>
        private int _measureInterval;
        private string _recordName;
        /// <summary>
        /// Milliseconds.
        /// </summary>
        private int _saveInterval;
        private DataRecord _record;
        private bool _isPaused;
        private bool _hasSaveFile;
        /// <summary>
        /// Set once per run, when the first reading triggers a save.
        /// </summary>
        private bool _firstSaveExecuted;
        /// <summary>
        /// Created in Start and disposed in Stop.
        /// </summary>
        private CommunicationHandler _communicationHandler;

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one lock is shared by every instance of the service.
        /// </summary>
        private static readonly object RecordLock = new object();

        #endregion
    }
}
