/*
 * Creates one instance of every view control up front and registers each under a ViewTypes key
 * with the navigation service that the service locator supplies. Bindings read the control
 * properties and call SwitchCommand, whose string parameter goes to NavigateTo to change the shown
 * view. Replacing NavigationService raises change notifications for SwitchCommand, CanNavigate and
 * itself, so bindings re-read them. The locator must resolve IViewNavigationService to a
 * ViewNavigationService before construction; otherwise nothing is registered and NavigationService
 * stays null.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using CommonServiceLocator;
using Datasuite.Views.Calibration;
using Datasuite.Views.DeviceConfig;
using Datasuite.Views.Settings;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using Help = Datasuite.Views.Settings.Help;

namespace Datasuite.Views.Navigation
{
    /// <summary>
    /// Each control is a get-only property, so bindings read the same instance that is registered
    /// with the navigation service.
    /// </summary>
    public class ViewsNavigation : INotifyPropertyChanged
    {
        #region data

        /// <summary>
        /// Null until ConfigureNavigation finds a ViewNavigationService.
        /// </summary>
        private ViewNavigationService _NavigationService;

        /// <summary>
        /// Created on first read of SwitchCommand and reused after that.
        /// </summary>
        private RelayCommand<string> _switchCommand;

        #endregion data

        #region data controls

        public UserControl StartControl { get; }
        public UserControl ConnectDeviceControl { get; }
        public UserControl LiveDataControl { get; }
        public UserControl ProgramDeviceControl { get; }
        public UserControl ChooseDataRecordControl { get; }
        public UserControl VisualizeControl { get; }
        public UserControl ReportControl { get; }
        public UserControl ExportControl { get; }
        public UserControl SettingsControl { get; }
        public UserControl ReadDataControl { get; }
        public UserControl DeviceInfoConfigurationControl { get; }
        public UserControl WaterConfigurationControl { get; }
        public UserControl HelpControl { get; }
        public UserControl ReleaseNotes { get; }
        public UserControl RecordingConfigurationControl { get; }
        public UserControl DeviceTimeConfigurationControl { get; }
        public UserControl GeneralRecordingConfigurationControl { get; }
        public UserControl IntervalRecordingConfigurationControl { get; }
        public UserControl EventRecordingConfigurationControl { get; }
        public UserControl CalibrationControl { get; }
        public UserControl ConductivityConfigurationControl { get; }
        public UserControl ConvertControl { get; }


        #endregion data controls

        #region construction

        /// <summary>
        /// All controls must exist before ConfigureNavigation runs, because Configure receives
        /// these property values; calling it earlier would register nulls.
        /// </summary>
        public ViewsNavigation()
        {
            StartControl = new Start();
            ConnectDeviceControl = new ConnectDevices();
            LiveDataControl = new LiveData();
            ProgramDeviceControl = new ProgramDevice();
            ChooseDataRecordControl = new ChooseDataRecord();
            VisualizeControl = new Visualize();
            ReportControl = new Report();
            ExportControl = new Export();
            // A bare Settings here resolves to the Datasuite.Views.Settings namespace rather than
            // the control type, so the full name is needed.
            SettingsControl = new Datasuite.Views.Settings.Settings();
            ReadDataControl = new ReadData();
            HelpControl = new Help();
            ReleaseNotes = new ReleaseNotes();
            DeviceInfoConfigurationControl = new DeviceInfoConfiguration();
            WaterConfigurationControl = new WaterConfiguration();
            DeviceTimeConfigurationControl = new DeviceTimeConfiguration();
            GeneralRecordingConfigurationControl = new GeneralRecordingConfiguration();
            IntervalRecordingConfigurationControl = new IntervalRecordingConfiguration();
            EventRecordingConfigurationControl = new EventRecordingConfiguration();
            CalibrationControl = new DeviceCalibration();
            ConductivityConfigurationControl = new ConductivityConfiguration();
            ConvertControl = new Convert();

            ConfigureNavigation();
        }

        private void ConfigureNavigation()
        {
            // The pattern match fails when the locator returns null or another
            // IViewNavigationService implementation, and the method then returns without
            // registering anything.
            if (!(ServiceLocator.Current.GetInstance<IViewNavigationService>() is ViewNavigationService
                viewNavigationService)) return;
            // Going through the property rather than the field raises the change notifications
            // before any view is registered.
            NavigationService = viewNavigationService;
            // Each key is paired with one control; adding a view needs a property, a constructor
            // line and a Configure line here.
            NavigationService.Configure(ViewTypes.Start, StartControl);
            NavigationService.Configure(ViewTypes.ConnectDevices, ConnectDeviceControl);
            NavigationService.Configure(ViewTypes.LiveData, LiveDataControl);
            NavigationService.Configure(ViewTypes.ProgramDevice, ProgramDeviceControl);
            NavigationService.Configure(ViewTypes.ChooseDataRecord, ChooseDataRecordControl);
            NavigationService.Configure(ViewTypes.Visualize, VisualizeControl);
            NavigationService.Configure(ViewTypes.Report, ReportControl);
            NavigationService.Configure(ViewTypes.Export, ExportControl);
            NavigationService.Configure(ViewTypes.Settings, SettingsControl);
            NavigationService.Configure(ViewTypes.ReadData, ReadDataControl);
            NavigationService.Configure(ViewTypes.Help, HelpControl);
            NavigationService.Configure(ViewTypes.ReleaseNotes, ReleaseNotes);
            NavigationService.Configure(ViewTypes.DeviceInfoConfiguration, DeviceInfoConfigurationControl);
            NavigationService.Configure(ViewTypes.WaterConfiguration, WaterConfigurationControl);
            NavigationService.Configure(ViewTypes.DeviceTimeConfiguration, DeviceTimeConfigurationControl);
            NavigationService.Configure(ViewTypes.GeneralRecordingConfiguration, GeneralRecordingConfigurationControl);
            NavigationService.Configure(ViewTypes.IntervalRecordingConfiguration, IntervalRecordingConfigurationControl);
            NavigationService.Configure(ViewTypes.EventRecordingConfiguration, EventRecordingConfigurationControl);
            NavigationService.Configure(ViewTypes.ConductivityConfiguration, ConductivityConfigurationControl);
            NavigationService.Configure(ViewTypes.CalibrationConfiguration, CalibrationControl);
            NavigationService.Configure(ViewTypes.Convert, ConvertControl);
        }

        #endregion construction

        #region properties

        public ViewNavigationService NavigationService
        {
            get => _NavigationService;
            set
            {
                // Skips the notifications when the same instance is assigned again.
                if (Equals(_NavigationService, value)) return;
                _NavigationService = value;
                // SwitchCommand and CanNavigate both depend on the service, so they are announced
                // as well, though the cached command instance itself does not change.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SwitchCommand)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanNavigate)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigationService)));
            }
        }

        /// <summary>
        /// The lambda reads NavigationService when it runs, not when it is created, so a later
        /// replacement of the service is still used. No CanExecute is given, so the command can
        /// always execute.
        /// </summary>
        public RelayCommand<string> SwitchCommand =>
            _switchCommand ?? (_switchCommand = new RelayCommand<string>(NewControl => { NavigationService.NavigateTo(NewControl); }));

        /// <summary>
        /// Forwards the service's value; PropertyChanged fires for it only when the whole service
        /// is replaced, not when the service's own value changes.
        /// </summary>
        public bool CanNavigate => NavigationService.CanNavigate;

        #endregion properties

        #region event handling

        /// <summary>
        /// Applies NonSerialized to the event's backing field, so subscribed handlers are not
        /// serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying to a local means a handler removed on another thread between the null check
            // and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }

        #endregion event handling
    }
}
