/*
 * Backs the water configuration page. InitializeModel builds a WaterConfigModel for the selected
 * device and forwards every change of that model as a change of WallHeightInMeter, which the view
 * reads. WallHeightInMeter yields a compensated wall height only for the overflow calculation
 * types. SetFormFactorCommand writes a chosen factor into the model and refreshes bindings on
 * ConfigModel, and CalculationTypes supplies the list of calculation types to pick from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Datasuite.Interfaces;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.Entities.Calculations;
using Datasuite.Views.Navigation;
using MitaTix.Shared.Entities.Channel;

namespace Datasuite.ViewModels.DeviceConfig
{
    public class WaterConfigurationViewModel : ConfigBaseViewModel, ISetFormFactor
    {
        private readonly IChannelProvider _channelProvider;
        private readonly IWaterConfiguration _waterConfiguration;
        private readonly IValidationErrorMessages _validationMessages;
        private readonly IChannelNameService _channelNameService;

        public WaterConfigurationViewModel(IViewNavigationService navigationService, IChannelProvider channelProvider, INotificationService notificationService, IWaterConfiguration waterConfiguration, IValidationErrorMessages validationMessages, IChannelNameService channelNameService) 
            : base(navigationService, notificationService)
        {
            _channelProvider = channelProvider;
            _waterConfiguration = waterConfiguration;
            _validationMessages = validationMessages;
            _channelNameService = channelNameService;
        }

        public override string Title => Resources.Title_Configuration + " > " + Resources.Title_WaterConfiguration;

        public override bool CanSave => IsDirty && !ConfigModel.HasErrors;

        public override void InitializeModel()
        {
            ConfigModel = new WaterConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _validationMessages, _waterConfiguration, _channelProvider, _channelNameService);
            // Any property change, whatever its name, re-raises WallHeightInMeter, so the derived
            // height follows edits to wall height, offset, density, gravity or calculation type.
            ConfigModel.PropertyChanged += (e, s) => OnPropertyChanged(nameof(WallHeightInMeter));
        }

        public override void AfterModelLoaded()
        {

        }

        public ICommand SetFormFactorCommand => new RelayCommand<double>(SetFormFactor);

        /// <summary>
        /// Each calculation type once: OverflowPoleni and OverflowThomson are second names of
        /// FlowTheoreticalFormWidth and FlowTabulatedFormAngle.
        /// </summary>
        public IEnumerable<DeviceCalculationType> CalculationTypes => Enum.GetValues(typeof(DeviceCalculationType)).Cast<DeviceCalculationType>().Distinct();

        /// <summary>
        /// A height is computed only when a model exists and its type is OverflowPoleni or
        /// OverflowThomson. Because enum values compare by number, the types sharing those values
        /// match too. Otherwise, including before InitializeModel, the result is 0.0. The height
        /// comes from HeightOfWaterCalculator.CalculateSingleCompensated, using the model's wall
        /// height, offset, density and gravity.
        /// </summary>
        public double? WallHeightInMeter => !(ConfigModel == null || ((WaterConfigModel) ConfigModel).CalculationType != DeviceCalculationType.OverflowPoleni && ((WaterConfigModel) ConfigModel).CalculationType != DeviceCalculationType.OverflowThomson) ? HeightOfWaterCalculator.CalculateSingleCompensated(((WaterConfigModel) ConfigModel).WallHeight, ((WaterConfigModel) ConfigModel).Offset, ((WaterConfigModel) ConfigModel).Density, ((WaterConfigModel) ConfigModel).Gravity) : 0.0;

        private void SetFormFactor(double factor)
        {
            ((WaterConfigModel) ConfigModel).FormFactor = factor;
            // Raising ConfigModel rather than FormFactor makes bindings that go through
            // ConfigModel read the model again, so the new factor is shown.
            OnPropertyChanged(nameof(ConfigModel));
        }
    }
}
