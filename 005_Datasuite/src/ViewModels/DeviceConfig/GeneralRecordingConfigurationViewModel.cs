/*
 * Presents the general recording settings of a GeneralRecordingConfigModel. It splits the model's
 * single start date into separate date and time values for two pickers, and folds its two start
 * flags into a three-way start mode for radio buttons. Every wrapper reads and writes the model
 * directly through a cast. Each model PropertyChanged re-raises all derived properties so the view
 * stays in step. Saving is allowed only when something changed and not every channel is inactive.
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

namespace Datasuite.ViewModels.DeviceConfig
{
    /// <summary>
    /// View model for the <see cref="GeneralRecordingConfiguration"/> view.
    /// </summary>
    public class GeneralRecordingConfigurationViewModel : ConfigBaseViewModel
    {

        private readonly IRecordingConfiguration _recordingConfiguration;

        private readonly IValidationErrorMessages _validationMessages;

        /// <inheritdoc />
        public GeneralRecordingConfigurationViewModel(IViewNavigationService navigationService, INotificationService notificationService, IRecordingConfiguration recordingConfiguration, IValidationErrorMessages validationMessages) : base(navigationService, notificationService)
        {
            _recordingConfiguration = recordingConfiguration;
            _validationMessages = validationMessages;
        }

        /// <inheritdoc />
        public override string Title => $"{Resources.Title_Configuration} > {Resources.Title_RecordingConfiguration} > {Resources.Title_GeneralRecordingConfig}";

        /// <inheritdoc />
        public override void InitializeModel()
        {
            ConfigModel = new GeneralRecordingConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration, _validationMessages);
            ConfigModel.PropertyChanged += (sender, args) => { AllPropertyChanged(); };
        }

        /// <summary>
        /// The currently selected start date of the measurement.
        /// </summary>
        public DateTime StartMeasurementDate
        {
            get { return StartDate; }
            set
            {
                // Only the calendar date of the picked value is kept and the stored time of day is
                // added back. For example, picking another day while the start time is 08:30 keeps
                // 08:30.
                if (DateTime.Equals(StartMeasurementDate, value))
                    return;
                var tmp = value.Date;
                StartDate = tmp.Add(StartDate.TimeOfDay);
                OnPropertyChanged("StartMeasurementDate");
            }
        }

        /// <summary>
        /// The currently selected start time of the measurement.
        /// </summary>
        public DateTime StartMeasurementTime
        {
            get { return StartDate; }
            set
            {
                if (DateTime.Equals(StartMeasurementTime, value))
                    return;
                // Keeps the stored date and replaces only the time of day. A picked 14:05 on any
                // day moves the start to 14:05 on the date already stored.
                StartDate = (StartDate.Date).Add(value.TimeOfDay);
                OnPropertyChanged("StartMeasurementTime");
            }
        }

        /// <summary>
        /// Whether the device never starts the measurement.
        /// </summary>
        public bool NeverStart
        {
            // True only when both model flags are false; without a model it reads false.
            get { return ConfigModel != null && !((GeneralRecordingConfigModel)ConfigModel).StartToRecordImmediately && !((GeneralRecordingConfigModel)ConfigModel).StartToRecordAtStartDate; }
            set
            {
                if (NeverStart == value)
                    return;
                // Only true has an effect, clearing both flags. Setting false leaves the model
                // alone and just raises the notification.
                if (value)
                {
                    ((GeneralRecordingConfigModel)ConfigModel).StartToRecordImmediately = false;
                    ((GeneralRecordingConfigModel)ConfigModel).StartToRecordAtStartDate = false;
                }

                OnPropertyChanged("NeverStart");
            }
        }

        /// <summary>
        /// The start mode property used by the radio buttons.
        /// 0 - Start immediately
        /// 1 - Start at defined date
        /// 2 - Never start
        /// </summary>
        public int StartMode
        {
            get
            {
                // The immediate flag is checked first, so the mode reads 0 whenever that flag is
                // set. This getter casts without a null check and needs a loaded model.
                if (((GeneralRecordingConfigModel) ConfigModel).StartToRecordImmediately)
                    return 0;
                if (((GeneralRecordingConfigModel) ConfigModel).StartToRecordAtStartDate)
                    return 1;
                return 2;
            }
            set
            {
                if (StartMode == value)
                    return;
                // Values other than 0, 1 and 2 match no case, so the model is left as it is while
                // the notification is still raised.
                switch (value)
                {
                    case 0:
                        ((GeneralRecordingConfigModel) ConfigModel).StartToRecordImmediately = true;
                        break;
                    case 1:
                        ((GeneralRecordingConfigModel) ConfigModel).StartToRecordAtStartDate = true;
                        break;
                    case 2:
                        ((GeneralRecordingConfigModel) ConfigModel).StartToRecordAtStartDate = false;
                        ((GeneralRecordingConfigModel) ConfigModel).StartToRecordImmediately = false;
                        break;
                }
                OnPropertyChanged("StartMode");
            }
        }

        /// <inheritdoc />
        public override bool CanSave
        {
            // Both conditions must hold. For example, a changed configuration with every channel
            // switched off cannot be saved.
            get { return IsDirty && !AreAllChannelsInactive; }
        }

        /// <summary>
        /// Checks if no channel is active.
        /// </summary>
        public bool AreAllChannelsInactive
        {
            get
            {
                // A null model or null channel list reads as false and so does not block saving.
                // An empty list reads as true, because All over no items is true.
                return ((GeneralRecordingConfigModel) ConfigModel)?.Channels != null &&
                       ((GeneralRecordingConfigModel) ConfigModel).Channels.All(x => !x.IsChannelActive);
            }
        }

        /// <summary>
        /// Called for every model change, whatever property changed, so all derived values refresh
        /// together.
        /// </summary>
        private void AllPropertyChanged()
        {
            OnPropertyChanged("StartDate");
            OnPropertyChanged("StartMeasurementDate");
            OnPropertyChanged("StartMeasurementTime");
            OnPropertyChanged("NeverStart");
            OnPropertyChanged("StartMode");
            OnPropertyChanged("AreAllChannelsInactive");
        }

        private DateTime StartDate
        {
            get
            {
                // Without a model the getter yields DateTime.MinValue instead of throwing; the
                // setter still assumes a model exists.
                return ConfigModel != null ? ((GeneralRecordingConfigModel)ConfigModel).StartDate : new DateTime();
            }
            set
            {
                if (DateTime.Equals(StartDate, value))
                    return;
                ((GeneralRecordingConfigModel)ConfigModel).StartDate = value;
                // Both picker properties derive from this value, so both are announced together
                // with it.
                OnPropertyChanged("StartMeasurementDate");
                OnPropertyChanged("StartMeasurementTime");
                OnPropertyChanged("StartDate");
            }
        }

        /// <inheritdoc />
        public override void AfterModelLoaded()
        {
            // Raises every derived property so that the bindings pick up the freshly loaded model.
            AllPropertyChanged();
        }
    }
}
