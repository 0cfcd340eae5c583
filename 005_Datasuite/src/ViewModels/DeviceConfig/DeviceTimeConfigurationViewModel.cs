/*
 * Drives the device time configuration. After the model loads, it reads the IANA time zone from
 * settings and computes the current time in that zone, cut to whole seconds. It stores that value
 * as the time to write and exposes Correction as its gap from the device's own time. Reset runs
 * the base reset and then recomputes these values.
 */
using System;
using System.Windows.Input;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Localization;

namespace Datasuite.ViewModels.DeviceConfig
{
    /// <summary>
    /// The viewmodel of the DeviceTimeConfiguration view
    /// </summary>
    public class DeviceTimeConfigurationViewModel : ConfigBaseViewModel
    {
        private readonly IRecordingConfiguration _recordingConfiguration;
        /// <summary>
        /// Refreshed from settings only in AfterModelLoaded, so a change of zone in settings takes
        /// effect at the next load or reset.
        /// </summary>
        private string _selectedIanaTimeZone;

        /// <inheritdoc />
        public DeviceTimeConfigurationViewModel(
            IViewNavigationService navigationService,
            INotificationService notificationService,
            IRecordingConfiguration recordingConfiguration
            ) 
            : base(navigationService, notificationService)
        {
            _recordingConfiguration = recordingConfiguration;
        }

        /// <inheritdoc />
        public override ICommand ResetCommand => new RelayCommand(
                                                            () => {
                                                                    // Calling AfterModelLoaded after the base reset
                                                                    // recomputes the time to write and Correction from
                                                                    // the current clock.
                                                                    base.ResetCommand.Execute(null);
                                                                    AfterModelLoaded();
                                                                }
                                                        );

        /// <inheritdoc />
        public override string Title => Resources.Title_Configuration + " > " + Resources.Title_DeviceTime;
        
        /// <inheritdoc />
        public override bool CanSave => true;

        private void FillDeviceTimeToWrite()
        {
            var timeStampUtc = DateTime.UtcNow;
            var dateTimeHelper = new DateTimeHelper(_selectedIanaTimeZone);
            var localizedLastLogTime = dateTimeHelper.LocalizeDateTime(timeStampUtc);
            // Subtracting ticks modulo TicksPerSecond truncates to whole seconds while keeping
            // Kind; for example, 12:00:05.7 becomes 12:00:05.
            var localizedLastLogTimeWithoutMillis = new DateTime(localizedLastLogTime.Ticks - localizedLastLogTime.Ticks % TimeSpan.TicksPerSecond, localizedLastLogTime.Kind);

            ((DeviceTimeConfigModel)ConfigModel).DeviceTimeToWrite = localizedLastLogTimeWithoutMillis.Subtract( TimeSpan.FromMilliseconds(localizedLastLogTimeWithoutMillis.Millisecond));

            OnPropertyChanged(nameof(Correction));
        }

        /// <summary>
        /// Null when there is no model or no time to write. A positive value means the time to
        /// write is later than the device clock; for example, 10:00:05 against 10:00:00 gives +5 s.
        /// </summary>
        public TimeSpan? Correction => ((DeviceTimeConfigModel)ConfigModel)?.DeviceTimeToWrite?.Subtract(((DeviceTimeConfigModel)ConfigModel).DeviceTime);

        /// <inheritdoc />
        public override void InitializeModel()
        {
            ConfigModel = new DeviceTimeConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _recordingConfiguration);
        }

        /// <inheritdoc />
        public override void AfterModelLoaded()
        {
            _selectedIanaTimeZone = Settings.Default.IanaTimeZoneName;
            FillDeviceTimeToWrite();
            OnPropertyChanged(nameof(Correction));
            // Raising ConfigModel makes bindings that go through the model read it again.
            OnPropertyChanged(nameof(ConfigModel));
        }
    }
}
