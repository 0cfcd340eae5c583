/*
 * Edits the primary and secondary recording intervals of an IntervalRecordingConfigModel as
 * separate hour, minute and second fields. It also shows how long the device can record at the
 * primary interval before its memory is full. After the model loads, ReadAdditional reads the
 * memory size and the number of active record channels from the selected device. The duration text
 * feeds those two figures, with the primary interval, through IDeviceRecordDuration. Each field
 * setter rebuilds the whole TimeSpan and writes it to the model, and the private interval
 * properties then announce every part that may have changed.
 */
using System;
using System.Linq;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Services.NotificationService;
using Datasuite.Views;
using Datasuite.Views.Navigation;
using Exceptionless;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.WaterCalculation.RecordCalculation;

namespace Datasuite.ViewModels.DeviceConfig
{
    /// <summary>
    /// View model for the <see cref="IntervalRecordingConfiguration"/> view.
    /// </summary>
    public class IntervalRecordingConfigurationViewModel : ConfigBaseViewModel
    {

        private readonly IRecordingConfiguration _recordingConfiguration;
        private readonly IDeviceRecordDuration _recordDuration;
        private readonly IEventRecordingConfiguration _eventRecording;
        private readonly IValidationErrorMessages _validationMessages;

        /// <summary>
        /// Memory size and active channel count, both filled by ReadAdditional. They stay 0 until
        /// AfterModelLoaded, so any duration text computed before then uses zeros.
        /// </summary>
        private int _memorySize;
        private int _channelsAmount;

        /// <inheritdoc />
        public IntervalRecordingConfigurationViewModel(IViewNavigationService navigationService, INotificationService notificationService, IRecordingConfiguration recordingConfiguration, IDeviceRecordDuration recordDuration, IEventRecordingConfiguration eventRecording, IValidationErrorMessages validationMessages) : base(navigationService, notificationService)
        {
            _recordingConfiguration = recordingConfiguration;
            _recordDuration = recordDuration;
            _eventRecording = eventRecording;
            _validationMessages = validationMessages;
        }

        /// <inheritdoc />
        public override string Title => $"{Resources.Title_Configuration} > {Resources.Title_RecordingConfiguration} > {Resources.Title_IntervalRec}";

        /// <inheritdoc />
        public override void InitializeModel()
        {
            ConfigModel = new IntervalRecordingConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration, _eventRecording, _validationMessages);
            // Any model change re-raises every interval part and the duration text.
            ConfigModel.PropertyChanged += (sender, args) => { AllPropertyChanged(); };
        }

        /// <inheritdoc />
        public override void AfterModelLoaded()
        {
            // The device reads come before the notifications, so MaxRecordingDuration is first
            // re-read with the real memory and channel figures.
            ReadAdditional();
            AllPropertyChanged();
        }

        private void ReadAdditional()
        {
            using (new CommunicationHandler(ViewTypes.IntervalRecordingConfiguration))
            {
                _memorySize = _recordingConfiguration.ReadSizeOfMemory(ConnectedDevices.Instance.SelectedDevice);
                // Only channels flagged as active are counted, not every available record channel.
                _channelsAmount =
                    _recordingConfiguration.ReadAvailableAndActivRecordChannels(ConnectedDevices.Instance
                        .SelectedDevice).Count(channel => channel.IsChannelActive);
            }

        }

        private void AllPropertyChanged()
        {
            OnPropertyChanged("PrimaryInterval");
            OnPropertyChanged("PrimaryIntervalSeconds");
            OnPropertyChanged("PrimaryIntervalMinutes");
            OnPropertyChanged("PrimaryIntervalHours");
            OnPropertyChanged("SecondaryInterval");
            OnPropertyChanged("SecondaryIntervalSeconds");
            OnPropertyChanged("SecondaryIntervalMinutes");
            OnPropertyChanged("SecondaryIntervalHours");
            OnPropertyChanged("MaxRecordingDuration");
        }

        /// <summary>
        /// Shows how long we can record with the defined intervals until the memory is full.
        /// </summary>
        public string MaxRecordingDuration
        {
            get
            {
                // Depends on the primary interval alone; the secondary interval plays no part in
                // it.
                return $@"{Resources.Label_MemoryFullAfter} {TimeSpanToTextLabel(_recordDuration.Calculate(PrimaryInterval, _memorySize, _channelsAmount))}";
            }
        }

        private string TimeSpanToTextLabel(TimeSpan time)
        {
            // Each part is preceded by a space, so the result starts with one. Days appear only
            // when above zero, while hours, minutes and seconds always appear, even at 0. A part
            // uses the singular label only for exactly 1. For example, 1 day, 2 hours, 0 minutes
            // and 1 second gives the singular day label, plural hour and minute labels, and the
            // singular second label.
            var text = string.Empty;
            if (time.Days > 0)
            {
                text += $@" {time.Days} ";
                text += (time.Days == 1) ? Resources.Label_Day : Resources.Label_Days;
            }
            
            text += $@" {time.Hours} ";
            text += (time.Hours == 1) ? Resources.Label_Hour : Resources.Label_Hours;
            text += $@" {time.Minutes} ";
            text += (time.Minutes == 1) ? Resources.Label_Minute : Resources.Label_Minutes;
            text += $@" {time.Seconds} ";
            text += (time.Seconds == 1) ? Resources.Label_Second : Resources.Label_Seconds;
            return text;
        }

        /// <inheritdoc />
        public override bool CanSave
        {
            // Needs unsaved changes and no validation errors on the model.
            get { return IsDirty && !ConfigModel.HasErrors; }
        }

        /// <summary>
        /// The recording interval hours of the primary interval.
        /// </summary>
        public int PrimaryIntervalHours
        {
            // Hours holds only the hour component, 0 to 23; whole days in the interval are not
            // reflected here.
            get { return PrimaryInterval.Hours; }
            set
            {
                if (PrimaryIntervalHours == value)
                    return;
                // The interval is rebuilt with zero days, so any day part of the current interval
                // is dropped. TimeSpan normalises overflow: 25 hours is stored as one day and one
                // hour, and this field then reads back 1.
                PrimaryInterval = new TimeSpan(0, value, PrimaryInterval.Minutes, PrimaryInterval.Seconds);
                OnPropertyChanged("PrimaryIntervalHours");
            }
        }

        /// <summary>
        /// The recording interval minutes of the primary interval.
        /// </summary>
        public int PrimaryIntervalMinutes
        {
            get { return PrimaryInterval.Minutes; }
            set
            {
                if (PrimaryIntervalMinutes == value)
                    return;
                // Minutes above 59 carry into hours. Setting 75 with 0 hours and 0 seconds gives
                // 01:15:00, so the minute field reads 15 and the hour field 1; this is why the
                // interval setter announces all three parts.
                PrimaryInterval = new TimeSpan(0, PrimaryInterval.Hours, value, PrimaryInterval.Seconds);
                OnPropertyChanged("PrimaryIntervalMinutes");
            }
        }

        /// <summary>
        /// The recording interval seconds of the primary interval.
        /// </summary>
        public int PrimaryIntervalSeconds
        {
            get { return PrimaryInterval.Seconds; }
            set
            {
                if (PrimaryIntervalSeconds == value)
                    return;
                // Seconds carry into minutes in the same way: 90 seconds adds one minute and
                // leaves 30.
                PrimaryInterval = new TimeSpan(0, PrimaryInterval.Hours, PrimaryInterval.Minutes, value);
                OnPropertyChanged("PrimaryIntervalSeconds");
            }
        }

        /// <summary>
        /// The recording interval hours of the secondary interval.
        /// </summary>
        public int SecondaryIntervalHours
        {
            get { return SecondaryInterval.Hours; }
            set
            {
                if (SecondaryIntervalHours == value)
                    return;
                // Uses the same rebuild as the primary fields, with the same zero-day and carry
                // behaviour.
                SecondaryInterval = new TimeSpan(0, value, SecondaryInterval.Minutes, SecondaryInterval.Seconds);
                OnPropertyChanged("SecondaryIntervalHours");
            }
        }

        /// <summary>
        /// The recording interval minutes of the secondary interval.
        /// </summary>
        public int SecondaryIntervalMinutes
        {
            get { return SecondaryInterval.Minutes; }
            set
            {
                if (SecondaryIntervalMinutes == value)
                    return;
                SecondaryInterval = new TimeSpan(0, SecondaryInterval.Hours, value, SecondaryInterval.Seconds);
                OnPropertyChanged("SecondaryIntervalMinutes");
            }
        }

        /// <summary>
        /// The recording interval seconds of the secondary interval.
        /// </summary>
        public int SecondaryIntervalSeconds
        {
            get { return SecondaryInterval.Seconds; }
            set
            {
                if (SecondaryIntervalSeconds == value)
                    return;
                SecondaryInterval = new TimeSpan(0, SecondaryInterval.Hours, SecondaryInterval.Minutes, value);
                OnPropertyChanged("SecondaryIntervalSeconds");
            }
        }

        private TimeSpan PrimaryInterval
        {
            get
            {
                // Without a model this reads as zero, so the part getters and the duration text
                // work before loading. The setter still requires a model.
                return ConfigModel != null ? ((IntervalRecordingConfigModel)ConfigModel).PrimaryInterval : new TimeSpan();
            }
            set
            {
                if (TimeSpan.Equals(PrimaryInterval, value))
                    return;
                ((IntervalRecordingConfigModel)ConfigModel).PrimaryInterval = value;
                // The duration text depends on this interval, so it is refreshed along with all
                // three parts, which can all shift when a value carries over.
                OnPropertyChanged("MaxRecordingDuration");
                OnPropertyChanged("PrimaryIntervalHours");
                OnPropertyChanged("PrimaryIntervalMinutes");
                OnPropertyChanged("PrimaryIntervalSeconds");
                OnPropertyChanged("PrimaryInterval");
            }
        }

        private TimeSpan SecondaryInterval
        {
            get
            {
                return ConfigModel != null ? ((IntervalRecordingConfigModel)ConfigModel).SecondaryInterval : new TimeSpan();
            }
            set
            {
                if (TimeSpan.Equals(SecondaryInterval, value))
                    return;
                ((IntervalRecordingConfigModel)ConfigModel).SecondaryInterval = value;
                // There is no MaxRecordingDuration notification here, because the duration uses
                // only the primary interval.
                OnPropertyChanged("SecondaryIntervalHours");
                OnPropertyChanged("SecondaryIntervalMinutes");
                OnPropertyChanged("SecondaryIntervalSeconds");
                OnPropertyChanged("SecondaryInterval");
            }
        }
    }
}
