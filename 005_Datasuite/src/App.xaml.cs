/*
 * Runs the WPF application's startup and shutdown: it lets only one instance run, repairs or
 * upgrades the user settings, and applies the stored cultures, units and time zone. It also
 * registers the AutoMapper mapper, clears old PNG files from the report folder, shows the main
 * window and restores persisted channel names, then checks for updates. Startup order matters,
 * because every step after the corrupted-settings check reads or writes Settings.Default. A
 * corrupt user config file is handled by deleting it, starting a new process and killing this one.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using AutoMapper;
using CommonServiceLocator;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using Datasuite.Update;
using Datasuite.Views;
using Exceptionless;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Jot;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Entities.Units;
using NLog;
using Syncfusion.Licensing;
using ToastNotifications.Core;

namespace Datasuite
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Passed to the Syncfusion license provider during startup, before the main window is
        /// created.
        /// </summary>
        private const string SyncfusionLicense = "YOUR_SYNCFUSION_LICENSE_KEY";

        /// <summary>
        /// These names are system-wide, so every running instance opens the same event and mutex.
        /// </summary>
        private const string UniqueEventName = "KOLIBRIDesktopSingleInstance";
        private const string UniqueMutexName = "KOLIBRIDesktopSingleInstanceMutex";
        /// <summary>
        /// Kept in a field so the ownership taken in ShutdownIfAlreadyRunning stays with this
        /// instance.
        /// </summary>
        private Mutex _myMutex;
        /// <summary>
        /// A later instance sets this, and the first instance waits on it to bring its window
        /// forward.
        /// </summary>
        private EventWaitHandle _eventWaitHandle;
        private static readonly Logger Logger;

        static App()
        {
            Logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Each step below relies on the ones before it, for example settings must be repaired and
        /// upgraded before SetCultures reads them.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Returns before any settings, window or service is touched, so a second instance only
            // signals the first and exits.
            if (ShutdownIfAlreadyRunning())
            {
                return;
            }

            // Must run before any other Settings access, because a corrupt file would otherwise
            // throw later in an unguarded place.
            CheckSettingsForCorruptedFile();
            SyncfusionLicenseProvider.RegisterLicense(SyncfusionLicense);

            try
            {
                // A failure here is only logged, so error reporting being unavailable never stops
                // the application from starting.
                ExceptionlessClient.Default.Register(true);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            // Captures the dispatcher of the calling UI thread for later cross-thread calls, so it
            // has to run on the startup thread.
            DispatcherHelper.Initialize();

            // Runs before SetCultures so that values carried over from a previous settings version
            // are the ones applied.
            UpgradeUserSettings();

            SetCultures();

            // Profiles are registered with the database connection string from the IEnvironment
            // resolved through the service locator, which must already be configured at this
            // point.
            var mapperConfig= new MapperConfiguration(config => config.RegisterEntityToViewModelProfiles(ServiceLocator.Current.GetInstance<IEnvironment>().DatabaseConnectionString));

            var mapper = mapperConfig.CreateMapper();
            // The resolver ignores the requested type and always returns this single mapper.
            DependencyResolver.SetResolver(t => mapper);

            // Set SaveRecordPath
            if (Settings.Default.SaveRecordPath == string.Empty)
            {
                // An empty SaveRecordPath counts as unset: the default folder is created if needed
                // and stored, so later starts skip this block.
                var logFilePath = Globals.RecordSavePath;
                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }

                Settings.Default.SaveRecordPath = logFilePath;
                Settings.Default.Save();
            }

            // Clean report folder
            var reportFilePath = Globals.ReportPath;
            // Only files directly in the report folder whose extension equals the PNG extension
            // are removed; subfolders and other files stay.
            if (Directory.Exists(reportFilePath))
            {
                var directoryInfo = new DirectoryInfo(reportFilePath);
                var files = directoryInfo.GetFiles();

                foreach (var file in files)
                {
                    if (file.Extension.Equals(Globals.PngFileExtension))
                    {
                        try
                        {
                            // A file that cannot be deleted is logged and skipped, so the loop
                            // carries on with the rest.
                            file.Delete();
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, "Thumnail couldn't be deleted: " + file.FullName);
                        }
                    }
                }
            }

            var mainWindow = new MainWindow();
            mainWindow.Show();

            Logger.Info("KOLIBRI Desktop started");

            var notificator = SimpleIoc.Default.GetInstance<INotificationService>();
            notificator.ShowInformation(Datasuite.Properties.Resources.Notificaion_Welcome);

            // Create channel name configuration
            IChannelNameService channelNameService = SimpleIoc.Default.GetInstance<IChannelNameService>();
            // Jot tracks the three name collections of the channel name service under one key,
            // restores saved values on Apply and persists them each time PropertyChanged fires.
            var config = new StateTracker();
            config.Configure(channelNameService)
                .IdentifyAs("CustomizedChannelNames", NamingScheme.TypeNameAndKey)
                .AddProperties<ChannelNameService>(x => x.DeviceSpecificNames, y => y.DeviceTypeSpecificNames, z => z.GlobalNames)
                .RegisterPersistTrigger("PropertyChanged")
                .Apply();

            // Runs last, so any update prompt appears after the main window and the welcome
            // notification.
            CheckForUpdates(notificator);
        }

        private bool ShutdownIfAlreadyRunning()
        {
            // Check if an instance of KOLIBRI Desktop is already running or not. Code from https://stackoverflow.com/questions/9384662/how-to-make-wpf-application-singleinstance
            _myMutex = new Mutex(true, UniqueMutexName, out var created);
            // AutoReset means each Set releases exactly one wait, so every new start attempt
            // brings the window forward once.
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);

            // True only for the process that created the mutex, which is then the running
            // instance.
            if (created)
            {
                // Start thread for listening to second instance
                var thread = new Thread(() =>
                {
                    // Loops for the life of the process; the window is activated through the UI
                    // dispatcher because it cannot be touched from this thread, and the null
                    // checks cover an application that is already shutting down.
                    while (_eventWaitHandle.WaitOne())
                    {
                        Current?.Dispatcher?.BeginInvoke(new Action(() =>
                        ((MainWindow) Current.MainWindow)?.BringToForeground()));
                                            }
                })
                {
                    // A background thread does not keep the process alive once the application
                    // exits.
                    IsBackground = true
                };
                thread.Start();

                return false;
            }

            // Second instance, signal the other instance (to bring it back to the foreground)
            _eventWaitHandle.Set();

            Logger.Warn("Tried to start a second instance of KOLIBRI Desktop. Shut down initiated!");

            // Returning true tells Application_Startup to stop before doing any further startup
            // work.
            Shutdown();
            return true;
        }

        private static void CheckForUpdates(INotificationService notificator)
        {
            try
            {
                var updater = SimpleIoc.Default.GetInstance<IUpdater>();
                // A notification is pushed only when an update exists; clicking it starts the
                // install, and the callback's argument is ignored.
                if (updater.IsUpdateAvailable())
                    notificator.PushUpdate(Datasuite.Properties.Resources.Update_NewUpdateFound, Datasuite.Properties.Resources.Update_ClickToInstall,
                        x => UpdateKolibriDesktop(updater, notificator));
            }
            catch (Exception exception)
            {
                // Any failure, including resolving the updater, is logged with the running
                // assembly version and does not stop the application.
                Logger.Error(exception, $"Update checking from Version {Assembly.GetExecutingAssembly().GetName().Version} failed");
            }
        }

        private static void UpdateKolibriDesktop(IUpdater updater, INotificationService notificator)
        {
            try
            {
                // The update notification is cleared before installing; if installing throws, the
                // error is logged and shown to the user instead.
                notificator.ClearUpdateNotification();
                updater.InstallUpdate();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Update installing from Version {Assembly.GetExecutingAssembly().GetName().Version} failed");
                notificator.ShowError("Update failed");
            }
        }

        private void Application_Shutdown(object sender, ExitEventArgs e)
        {
            Logger.Info("KOLIBRI Desktop stopped");
        }

        private static void SetCultures()
        {
            // InvariantCulture marks an unset culture: a stored culture is applied, otherwise the
            // system's current culture is saved so later starts apply it.
            if (!Settings.Default.FormatCulture.Equals(CultureInfo.InvariantCulture))
            {
                CultureInfo.CurrentCulture = Settings.Default.FormatCulture;
            }
            else
            {
                // Save current format culture when the settings are empty
                Settings.Default.FormatCulture = CultureInfo.CurrentCulture;
                Settings.Default.Save();
            }

            if (!Settings.Default.LanguageCulture.Equals(CultureInfo.InvariantCulture))
            {
                CultureInfo.CurrentUICulture = Settings.Default.LanguageCulture;
            }
            else
            {
                // Save current language culture when the settings are empty
                Settings.Default.LanguageCulture = CultureInfo.CurrentUICulture;
                Settings.Default.Save();
            }

            // Set customized units by user
            CustomUnit pressureCustomUnit = Settings.Default.CustomPressureUnitFactor;
            // For each unit type, a built-in unit whose FullName equals the stored unit name wins;
            // if none matches, a unit is built from the stored custom name, factor and offset.
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Pressure).FirstOrDefault(x => x.FullName == Settings.Default.PressureUnit) ??
                new UnitInfo(pressureCustomUnit.FullName, pressureCustomUnit.ShortName, UnitType.Pressure, pressureCustomUnit.Factor, pressureCustomUnit.Offset, false));

            CustomUnit temperatureCustomUnit = Settings.Default.CustomTemperatureUnitFactor;
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Temperature).FirstOrDefault(x => x.FullName == Settings.Default.TemperatureUnit) ??
                new UnitInfo(temperatureCustomUnit.FullName, temperatureCustomUnit.ShortName, UnitType.Temperature, temperatureCustomUnit.Factor, temperatureCustomUnit.Offset, false));

            CustomUnit lengthCustomUnit = Settings.Default.CustomLengthUnitFactor;
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Length).FirstOrDefault(x => x.FullName == Settings.Default.LengthUnit) ??
                new UnitInfo(lengthCustomUnit.FullName, lengthCustomUnit.ShortName, UnitType.Length, lengthCustomUnit.Factor, lengthCustomUnit.Offset, false));

            CustomUnit conductivityCustomUnit = Settings.Default.CustomConductivityUnitFactor;
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Conductivity).FirstOrDefault(x => x.FullName == Settings.Default.ConductivityUnit) ??
                new UnitInfo(conductivityCustomUnit.FullName, conductivityCustomUnit.ShortName, UnitType.Conductivity, conductivityCustomUnit.Factor, conductivityCustomUnit.Offset, false));

            CustomUnit flowCustomUnit = Settings.Default.CustomFlowUnitFactor;
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Flow).FirstOrDefault(x => x.FullName == Settings.Default.FlowUnit) ??
                new UnitInfo(flowCustomUnit.FullName, flowCustomUnit.ShortName, UnitType.Flow, flowCustomUnit.Factor, flowCustomUnit.Offset, false));

            CustomUnit voltageCustomUnit = Settings.Default.CustomVoltageUnitFactor;
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Voltage).FirstOrDefault(x => x.FullName == Settings.Default.VoltageUnit) ??
                new UnitInfo(voltageCustomUnit.FullName, voltageCustomUnit.ShortName, UnitType.Voltage, voltageCustomUnit.Factor, voltageCustomUnit.Offset, false));

            CustomUnit forceCustomUnit = Settings.Default.CustomForceUnitFactor;
            UnitInfo.SetCurrentUnit(
                UnitInfo.GetUnits(UnitType.Force).FirstOrDefault(x => x.FullName == Settings.Default.ForceUnit) ??
                new UnitInfo(forceCustomUnit.FullName, forceCustomUnit.ShortName, UnitType.Force, forceCustomUnit.Factor, forceCustomUnit.Offset, false));

            CustomUnit volumeCustomUnit = Settings.Default.CustomVolumeUnitFactor;
            UnitInfo.SetCurrentUnit(UnitInfo.GetUnits(UnitType.Volume)
                                        .FirstOrDefault(x => x.FullName == Settings.Default.VolumeUnit) ??
                                    new UnitInfo(volumeCustomUnit.FullName, volumeCustomUnit.ShortName,
                                        UnitType.Volume, volumeCustomUnit.Factor, volumeCustomUnit.Offset, false));

            CustomUnit areaCustomUnit = Settings.Default.CustomAreaUnitFactor;
            UnitInfo.SetCurrentUnit(UnitInfo.GetUnits(UnitType.Area)
                                        .FirstOrDefault(x => x.FullName == Settings.Default.AreaUnit) ??
                                    new UnitInfo(areaCustomUnit.FullName, areaCustomUnit.ShortName, UnitType.Area,
                                        areaCustomUnit.Factor, areaCustomUnit.Offset, false));

            // An empty time zone name is filled with the system's IANA name, or with CET if that
            // lookup throws, and then saved.
            if (string.IsNullOrWhiteSpace(Settings.Default.IanaTimeZoneName))
            {
                try
                {
                    Settings.Default.IanaTimeZoneName = DateTimeHelper.GetLocalSystemIanaTimeZoneName();
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Local timezone could not be found");
                    Settings.Default.IanaTimeZoneName = "CET";
                }

                Settings.Default.Save();
            }
        }

        private void UpgradeUserSettings()
        {
            try
            {
                // Upgrade copies values from the previous settings version, and clearing and
                // saving the flag keeps later starts from upgrading again.
                if (Settings.Default.UpdateSettings)
                {
                    // Perform upgrade operation of Settings if a new version of the app with a new Settings.settings file exists
                    Settings.Default.Upgrade();
                    Settings.Default.UpdateSettings = false;
                    Settings.Default.Save();
                }
            }
            catch (System.Configuration.ConfigurationErrorsException exception)
            {
                HandleConfigurationErrorException(exception);
            }
        }

        private void CheckSettingsForCorruptedFile()
        {
            try
            {
                // Reload followed by reading a value forces the user config file to be parsed, so
                // a corrupt file throws here and is caught below.
                Settings.Default.Reload();
                var test = Settings.Default.SaveRecordPath;
            }
            catch (System.Configuration.ConfigurationErrorsException exception)
            {
                HandleConfigurationErrorException(exception);
            }
        }

        private void HandleConfigurationErrorException(System.Configuration.ConfigurationErrorsException ex)
        {
            // The file name comes from the exception or else its inner
            // ConfigurationErrorsException, and is empty when neither names one.
            var fileName = ex.Filename ?? (ex.InnerException as System.Configuration.ConfigurationErrorsException)?.Filename ?? string.Empty;
            Logger.Fatal(ex, $"Error on loading user configuration file. Trying to remove file and restart. Corrupted file: {fileName}");

            if (!string.IsNullOrEmpty(fileName))
            {
                // The bad file is deleted only when its name is known, so the restarted process
                // can create fresh settings.
                File.Delete(fileName);
                Settings.Default.Reload();
            }

            // Starts a new process from the application's own assembly location, then kills this
            // one, so startup never continues with broken settings.
            Process.Start(ResourceAssembly.Location);
            Process.GetCurrentProcess().Kill();
        }
    }
}
