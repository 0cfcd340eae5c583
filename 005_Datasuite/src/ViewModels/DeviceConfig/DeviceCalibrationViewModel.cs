/*
 * Backs the device calibration page. InitializeModel builds a DeviceCalibrationConfigModel for the
 * selected device, and AfterModelLoaded starts a timer that refreshes the model's calibration
 * values. Two commands zero the device or reset its calibration to factory settings. The timer
 * callback and both commands cast ConfigModel to DeviceCalibrationConfigModel, so they rely on
 * InitializeModel having run first. Device writes go through WroteToDevice, which turns a failure
 * into a logged warning and an error notice, and the success notice is shown only after a write
 * that returned normally. Dispose stops the polling.
 */
using System;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System.Threading;
using MitaTix.Shared.DeviceCommunication.Calibration;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.WaterCalculation.Calibration;
using Datasuite.Views.Navigation;
using Datasuite.Models;

namespace Datasuite.ViewModels.DeviceConfig
{
    public class DeviceCalibrationViewModel : ConfigBaseViewModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IDeviceCalibration _deviceCalibration;
        private readonly IChannelProvider _channelProvider;
        private readonly IValidationErrorMessages _validationMessages;
        private readonly INotificationService _notificationService;
        private readonly ICalibrationCalculator _calibrationCalculator;
        /// <summary>
        /// Null until AfterModelLoaded runs; its callbacks run on thread-pool threads, not the UI
        /// thread.
        /// </summary>
        private Timer _updateTimer;

        public DeviceCalibrationViewModel(IViewNavigationService navigationService, IDeviceCalibration deviceCalibration, IChannelProvider channelProvider, INotificationService notificationService, ICalibrationCalculator calibrationCalculator, IValidationErrorMessages validationMessages) 
            : base(navigationService, notificationService)
        {
            _deviceCalibration = deviceCalibration;
            _channelProvider = channelProvider;
            _validationMessages = validationMessages;
            _notificationService = notificationService;
            _calibrationCalculator = calibrationCalculator;
        }

        /// <summary>
        /// Each read of these properties builds a new RelayCommand around the same private method.
        /// </summary>
        public ICommand ResetToFactorySettingsCommand => new RelayCommand(ResetToFactorySettings);
        public ICommand SetZeroCommand => new RelayCommand(SetZero);

        public override string Title => Resources.Title_Configuration + " > " + Resources.Title_DeviceCalibration;

        public override bool CanSave => IsDirty && !ConfigModel.HasErrors;

        public override void InitializeModel()
        {
  
            ConfigModel = new DeviceCalibrationConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _deviceCalibration, _channelProvider, _calibrationCalculator, _validationMessages);
        }

        public override void AfterModelLoaded()
        {
            // The first refresh comes after 5000 ms, then one every 500 ms until the timer is
            // disposed.
            _updateTimer = new Timer(UpdatePressureValues, null, 5000, 500);
        }
        
        public override void Dispose()
        {
            base.Dispose();
            // The null check covers a view model that is disposed before AfterModelLoaded has
            // created the timer.
            _updateTimer?.Dispose();
        }

        private void UpdatePressureValues(object state)
        {
            // ConfigModel is read on each tick, so whichever model is current at that moment is
            // refreshed.
            var model = (DeviceCalibrationConfigModel)ConfigModel;
            // An exception on the timer's pool thread would end the program, so a device that
            // does not answer is only logged and read again on the next tick.
            try
            {
                model.UpdateCalibrationValues();
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Calibration values could not be read");
            }
        }

        private void SetZero()
        {
            var model = (DeviceCalibrationConfigModel)ConfigModel;
            // The method group binds to this model instance. On a false result the failure has
            // already been logged and shown, so only the success path is left to handle here.
            if (!WroteToDevice(model.SetToZero, "Calibration could not be set to zero"))
                return;
            Logger.Info("Calbibration set to zero");
            _notificationService.ShowSuccess(Resources.Notification_DeviceZeroSuccessful);
        }

        private void ResetToFactorySettings()
        {
            var model = (DeviceCalibrationConfigModel)ConfigModel;
            if (!WroteToDevice(model.ResetToFactorySettings, "Calibration could not be reset to factory settings"))
                return;
            Logger.Info("Calbibration set to factory settings");
            _notificationService.ShowSuccess(Resources.Notification_CalibrationFactorySettingsSuccesful);
        }

        /// <summary>
        /// Runs a write to the device. A device that does not answer gets an error notice instead
        /// of ending the program, and false is returned.
        /// </summary>
        private bool WroteToDevice(Action write, string failure)
        {
            try
            {
                write();
                return true;
            }
            catch (Exception e)
            {
                // The exception detail goes only to the log; the user sees the generic write-error
                // resource text.
                Logger.Warn(e, failure);
                _notificationService.ShowError(Resources.Error_ErrorWhileWritingToDevice);
                return false;
            }
        }
    }
}
