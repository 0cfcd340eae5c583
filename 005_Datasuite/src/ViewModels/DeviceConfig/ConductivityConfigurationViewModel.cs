/*
 * Backs the conductivity configuration page. InitializeModel builds a ConductivityConfigModel for
 * the device selected at that moment and hands it the injected conductivity configuration and
 * validation messages. The base view model then works with that model through ConfigModel. Saving
 * is offered only for changed, error-free input, and nothing runs after the model loads.
 */
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using Datasuite.Views.Navigation;
using Datasuite.Models;

namespace Datasuite.ViewModels.DeviceConfig
{
    public class ConductivityConfigurationViewModel : ConfigBaseViewModel
    {
        private readonly IConductivityConfiguration _conductivityConfiguration;
        private readonly IValidationErrorMessages _validationMessages;

        public ConductivityConfigurationViewModel(IViewNavigationService navigationService, INotificationService notificationService, IConductivityConfiguration conductivityConfiguration, IValidationErrorMessages validationMessages) : base(navigationService, notificationService)
        {
            _conductivityConfiguration = conductivityConfiguration;
            _validationMessages = validationMessages;
        }

        public override string Title => Resources.Title_Configuration + " > " + Resources.Title_Conductivity;

        /// <summary>
        /// Both checks must hold: a model that is unchanged, or has any validation error, keeps
        /// Save disabled.
        /// </summary>
        public override bool CanSave => IsDirty && !ConfigModel.HasErrors;
        
        public override void InitializeModel()
        {
            ConfigModel = new ConductivityConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _conductivityConfiguration, _validationMessages);
        }

        public override void AfterModelLoaded()
        {
        }
    }
}
