/*
 * A base view model for device configuration pages: it reads a configuration model from the
 * device, lets the user edit it, and writes it back. NavigatedTo rebuilds the time zone helper,
 * lets the subclass create ConfigModel through InitializeModel, subscribes to the model's changes
 * and starts Load. NavigatedFrom disposes the model. Load and Save talk to the device on a
 * thread-pool thread while a loading dialog is shown through the captured UI dispatcher; the
 * dialog session shared between callbacks is recorded when the dialog opens and closed when the
 * work ends. Model property changes are passed on as IsCommunicating, IsDirty and CanSave
 * notifications for the bound buttons.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Datasuite.Models;
using Datasuite.Services.NotificationService;
using Datasuite.Views.Dialogs;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.Messaging;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.Annotations;
using MaterialDesignThemes.Wpf;
using MitaTix.Shared.Entities.Device;
using Datasuite.ViewModels.Dialogs;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.DeviceCommunication.Exceptions;

using Microsoft.Extensions.Logging.Abstractions;
using System.ComponentModel;

using NLog.Extensions.Logging;

namespace Datasuite.ViewModels.DeviceConfig
{
    /// <summary>
    /// Subclasses supply Title, InitializeModel and AfterModelLoaded. InitializeModel must leave
    /// ConfigModel set, because NavigatedTo subscribes to it straight afterwards.
    /// </summary>
    public abstract class ConfigBaseViewModel : IFormButtonsViewModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region Private Fields

        private readonly IViewNavigationService _navigationService;
        private readonly INotificationService _notificationService;

        private ConfigModel _configModel;
        /// <summary>
        /// Set by OpenedDialog when a loading dialog opens, and cleared by ClosedDialog or after
        /// Load or Save closes it.
        /// </summary>
        private DialogSession _dialogSession;
        /// <summary>
        /// Turns UTC times into the configured IANA zone. It is built in the constructor and
        /// rebuilt on every NavigatedTo, so a changed setting is picked up.
        /// </summary>
        private DateTimeHelper _timeZone;

        #endregion Private Fields

        public abstract string Title { get; }
        public abstract void InitializeModel();
        public abstract void AfterModelLoaded();


        #region Constructors

        protected ConfigBaseViewModel(
            IViewNavigationService navigationService,
            INotificationService notificationService)
        {
            _navigationService = navigationService;
            _notificationService = notificationService;

            InstantiateTimeZone();
        }

        #endregion Constructors

        public ViewModelType ViewModelType => ViewModelType.DeviceBased;

        #region Public Properties

        public ConfigModel ConfigModel
        {
            get => _configModel;

            set
            {
                // Assigning an equal model raises no notifications.
                if (Equals(_configModel, value))
                    return;

                _configModel = value;

                // Update linked properties
                OnPropertyChanged(nameof(ResetCommand));
                // ResetCommand is included above because its RelayCommand is bound to the Reset of
                // the current model.
                OnPropertyChanged(nameof(IsCommunicating));
                OnPropertyChanged(nameof(IsDirty));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(ConfigModel));
            }
        }

        #endregion Public Properties

        #region Buttons and Pages handling

        public ICommand SaveCommand => new RelayCommand(Save);

        public virtual ICommand ResetCommand => new RelayCommand(ConfigModel.Reset);

        public ICommand BackCommand => new RelayCommand(NavigateBack);

        public bool CanGoBack => true;


        /// <summary>
        /// True while a save runs or until the model reports it has loaded. For example, a freshly
        /// initialized model with HasLoaded false counts as communicating.
        /// </summary>
        public bool IsCommunicating => ConfigModel.IsSaving || !ConfigModel.HasLoaded;

        public bool IsDirty => ConfigModel.IsDirty;

        /// <summary>
        /// Virtual so subclasses can add conditions; by default, saving only needs unsaved edits.
        /// </summary>
        public virtual bool CanSave => IsDirty;

        #endregion

        protected Microsoft.Extensions.Logging.ILogger GetLogger()
        {
            // Builds a new NLog-backed factory on each call and returns a logger with the category
            // "ConfigModel", separate from the static class Logger.
            return new NLog.Extensions.Logging.NLogLoggerFactory().CreateLogger("ConfigModel");
        }

        #region Command Actions

        /// <summary>
        /// Being async void, the caller cannot observe failures, so the outer catch logs anything
        /// thrown outside the inner handlers, at debug level only.
        /// </summary>
        public async void Save()
        {
            var loadingViewModel = new LoadingDialogViewModel(Datasuite.Properties.Resources.Dialog_WritingConfigToDevice);

            var view = new LoadingDialog()
            {
                DataContext = loadingViewModel
            };

            // Captured before Task.Run because on the worker thread CurrentDispatcher would return
            // that thread's dispatcher; the dialog must be shown and closed on the UI thread.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var written = false;
            try
            {
                await Task.Run(() =>
                {
                    // The task from Show is not awaited, so the write starts while the dialog
                    // stays open; OpenedDialog stores its session for closing later.
                    dispatcher.Invoke(() => DialogHost.Show(view, Globals.ContentDialog, OpenedDialog, ClosedDialog));

                    try
                    {
                        using (new CommunicationHandler("SaveConfiguration"))
                        {
                            ConfigModel.Save();
                            written = true;
                        } 
                    }
                    catch (MitaTix.Shared.DeviceCommunication.Exceptions.InvalidValidationException iex)
                    {
                        // The validation case is caught before the general one, so the user sees a
                        // message about invalid values rather than a generic write error.
                        Logger.Warn(iex, $"Validation error while writing device configuration. Invalid property: {iex.InvalidProperty}");
                        _notificationService.ShowError(Properties.Resources.Error_CouldNotWriteInvalidValidation);
                    }
                    catch (Exception sex)
                    {
                        Logger.Warn(sex, "Writing device information configuration caused an Exception");
                        
                        _notificationService.ShowError(Properties.Resources.Error_ErrorWhileWritingToDevice);
                    }
                    finally
                    {
                        // Runs after success and failure alike, so the loading dialog is closed
                        // either way; IsEnded, checked on the UI thread, skips a session that has
                        // already ended.
                        if (_dialogSession != null)
                        {
                            dispatcher.Invoke(() =>
                            {
                                if (!_dialogSession.IsEnded)
                                {
                                    _dialogSession.Close(true);
                                }
                            });

                            // Cleared here as well as in ClosedDialog, so the next Load or Save
                            // does not close a stale session.
                            _dialogSession = null;
                        }
                    }
                });

                // Both inner catches handle write errors; after a failed write the edits stay and
                // the page stays open, so the user can correct them or try again.
                if (!written)
                    return;

                // Runs after the awaited write: it resets the model, sends MessengerConfigWritten
                // with the same value as its token to receivers registered for it, and returns to
                // the previous page.
                ConfigModel.Reset();
                Messenger.Default.Send(Globals.MessengerConfigWritten, Globals.MessengerConfigWritten);
                _navigationService.GoBack();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, $"ConfigBaseViewModel:Save: Error during save");
            } 
        }

        /// <summary>
        /// Errors from the device read are caught inside the worker and shown as a notification.
        /// The dialog is then closed and AfterModelLoaded runs whether or not the read succeeded.
        /// </summary>
        public async void Load()
        {
            var loadingViewModel = new LoadingDialogViewModel(Datasuite.Properties.Resources.Dialog_ReadingConfigFromDevice);

            var view = new LoadingDialog()
            {
                DataContext = loadingViewModel
            };

            var dispatcher = Dispatcher.CurrentDispatcher;

            await Task.Run(() =>
            {
                dispatcher.Invoke(() => DialogHost.Show(view, Globals.ContentDialog, OpenedDialog, ClosedDialog));

                try
                {
                    using (new CommunicationHandler("LoadConfiguration"))
                    {
                        ConfigModel.Load();

                        // Update computer time in device configuration to actual time
                        if (ConfigModel is IUseComputerTime timeUsingConfigModel)
                        {
                            // Get the current utc time and convert it to the device's timezone
                            timeUsingConfigModel.UpdateComputerTime(_timeZone.LocalizeDateTime(DateTime.UtcNow));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"Reading device information configuration caused an Exception");
                    
                    _notificationService.ShowError(Datasuite.Properties.Resources.Error_ErrorWhileReadingFromDevice);
                }

                // No finally is needed here, because the catch above already handles every
                // exception from the read.
                if (_dialogSession != null)
                {
                    dispatcher.Invoke(() =>
                    {
                        if (!_dialogSession.IsEnded)
                        {
                            _dialogSession.Close(true);
                        }
                    });

                    _dialogSession = null;
                }
            });
            // Runs back on the calling context after the worker finishes, including after a failed
            // read.
            AfterModelLoaded();
        }

        private void NavigateBack() => _navigationService.GoBack();

        #endregion Command Actions

        #region Public Methods
        /// <summary>
        /// Order matters: InitializeModel must create the model before the subscription, and the
        /// subscription comes before Load so that changes made while loading refresh the bindings.
        /// </summary>
        public void NavigatedTo()
        {
            //Get the device time zone from settings. Getting settings from device also depends on the devicetime zone!
            InstantiateTimeZone();
            InitializeModel();
            ConfigModel.PropertyChanged += ChangedConfigModel;
            Load();
        }

        public void NavigatedFrom()
        {
            Dispose();
        }

        #endregion Public Methods

        #region Private Methods

        private void InstantiateTimeZone()
        {
            // Falls back to the local system's IANA zone name when the setting is null.
            string deviceTimeZone = Datasuite.Properties.Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();
            _timeZone = new DateTimeHelper(deviceTimeZone);
        }

        private void ClosedDialog(object sender, DialogClosingEventArgs eventargs)
        {
            _dialogSession = null;
        }

        private void OpenedDialog(object sender, DialogOpenedEventArgs args)
        {
            _dialogSession = args.Session;
        }

        /// <summary>
        /// Any model property change, whatever its name, is passed on as changes to the three
        /// derived properties.
        /// </summary>
        private void ChangedConfigModel(object sender, PropertyChangedEventArgs e)
        {
            // Update linked properties
            OnPropertyChanged(nameof(IsCommunicating));
            OnPropertyChanged(nameof(IsDirty));
            OnPropertyChanged(nameof(CanSave));
        }

        #endregion Private Methods


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        #region IDisposable

        /// <summary>
        /// Virtual so subclasses can release more. The model is disposed only when it implements
        /// IDisposable; otherwise nothing happens.
        /// </summary>
        public virtual void Dispose()
        {
            (ConfigModel as IDisposable)?.Dispose();
        }
        #endregion IDisposable
    }
}
