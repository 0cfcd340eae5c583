/*
 * Backs the device identity configuration. InitializeModel builds a DeviceInfoConfigModel for the
 * device selected in ConnectedDevices, passing in the injected general configuration and the
 * translated validation messages. Saving is enabled only while that model is dirty and has no
 * errors, and AfterModelLoaded does nothing here.
 */
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using Datasuite.Views.Navigation;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;

namespace Datasuite.ViewModels.DeviceConfig
{
    /// <summary>
    /// The viewmodel for the general device configuration
    /// </summary>
    public class DeviceInfoConfigurationViewModel : ConfigBaseViewModel
    {
        /// <summary>
        /// Kept only to pass to each new DeviceInfoConfigModel; this class calls nothing on it.
        /// </summary>
        private readonly IGeneralDeviceConfiguration _generalDeviceConfiguration;
        /// <summary>
        /// Supplies the localized texts that the model reports when validation fails.
        /// </summary>
        private readonly IValidationErrorMessages _validationMessages;


        /// <inheritdoc />
        public DeviceInfoConfigurationViewModel(IViewNavigationService navigationService, 
                                                INotificationService notificationService, 
                                                IGeneralDeviceConfiguration generalDeviceConfiguration,
                                                IValidationErrorMessages validationMessages
            )
            :base(
                navigationService, 
                notificationService
                )
        {
            _generalDeviceConfiguration = generalDeviceConfiguration;
            _validationMessages = validationMessages;
        }

        /// <inheritdoc />
        public override string Title => Resources.Title_Configuration + " > " + Resources.Title_DeviceIdentity;

        /// <inheritdoc />
        public override bool CanSave => IsDirty && !ConfigModel.HasErrors;

        /// <inheritdoc />
        public override void InitializeModel()
        {
            // Each call replaces the previous model, which drops any unsaved edits, and it uses
            // whatever device is selected at the moment of the call.
            ConfigModel = new DeviceInfoConfigModel(
                GetLogger(),
                ConnectedDevices.Instance.SelectedDevice,
                _generalDeviceConfiguration,
                _validationMessages);
        }

        /// <inheritdoc />
        public override void AfterModelLoaded()
        {
           
        }

    }
}
