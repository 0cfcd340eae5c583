/*
 * Backs a settings screen. It loads the saved settings and the channel-name overrides into
 * bindable properties, lets the user edit that working copy, and writes everything back only on
 * Save. The constructor stores its services and calls NavigatedTo, which fills the option lists
 * (cultures, IANA zones, units per type) and then calls LoadDefaultValues. LoadDefaultValues
 * reloads the settings store and deep-clones the channel-name maps from the channel-name service.
 * Each of nine unit types uses the same group of members: an option list, a selected predefined
 * unit, a custom unit, a flag saying which of the two is in effect, a decimal count and a computed
 * description text. Save writes the settings, converts the channel maps back into plain
 * dictionaries for the service, and shows a notification whose click restarts the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Datasuite.Annotations;
using Datasuite.Interfaces;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.ObservableDictionary;
using Datasuite.Properties;
using Datasuite.Services.NotificationService;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Views.Dialogs;
using Datasuite.Views.Navigation;
using Force.DeepCloner;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Entities.Units;
using MaterialDesignThemes.Wpf;
using ToastNotifications.Core;
using Application = System.Windows.Application;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;


namespace Datasuite.ViewModels
{
    /// <summary>
    /// All state is held in memory until Save runs. Cancel and Load throw edits away by reading the
    /// stored values again, and setters notify both their own name and the dependent properties so
    /// bound controls re-read them.
    /// </summary>
    public class SettingsViewModel : IFormButtonsViewModel, IFormViewModel, IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Key of the single entry in GlobalNames. Wrapping the global channel map in a one-entry
        /// dictionary gives it the same string-to-map shape as DeviceSpecificNames.
        /// LoadDefaultValues and Save both use this key, so they must agree on it.
        /// </summary>
        private const string GlobalString = "Global";

        /// <summary>
        /// The two mappers convert channel maps in opposite directions. One turns the service's
        /// plain Dictionary into an ObservableDictionary for binding, and the other turns it back
        /// for saving.
        /// </summary>
        public SettingsViewModel(IViewNavigationService navigationService,
                                 INotificationService notificationService,
                                 IChannelNameService channelNameService,
                                 IMapping<Dictionary<ChannelType, string>, ObservableDictionary<ChannelType, string>> channelTypeKeyMapper,
                                 IMapping<ObservableDictionary<ChannelType, string>, Dictionary<ChannelType, string>> channelTypeKeyReturnMapper)
        {
            // These fields are assigned before NavigatedTo runs at the end of the constructor.
            // NavigatedTo calls LoadDefaultValues, which reads _channelNameService and
            // _channelTypeKeyMapper, so calling it earlier would find them null.
            _navigationService = navigationService;
            _notificationService = notificationService;
            _channelNameService = channelNameService;
            _channelTypeKeyMapper = channelTypeKeyMapper;
            _channelTypeKeyReturnMapper = channelTypeKeyReturnMapper;

            // Enum.GetValues returns every declared DeviceType, so this list covers all types
            // whether or not they already have overrides.
            AllDeviceTypes = new List<DeviceType>(Enum.GetValues(typeof(DeviceType)).Cast<DeviceType>());

            // ConnectedDeviceId is computed when read, so a change of selected device only needs a
            // notification under that name. This class attaches the handler here and never
            // detaches it.
            ConnectedDevices.Instance.SelectedDeviceChanged += (s, e) => OnPropertyChanged(nameof(ConnectedDeviceId));
            // Runs the same setup as a later navigation, so the view model is fully populated as
            // soon as it is created.
            NavigatedTo();
        }

        /// <summary>
        /// Rebuilds the option lists each time the view is shown, then discards pending edits
        /// through LoadDefaultValues.
        /// </summary>
        public void NavigatedTo()
        {
            // Cultures selected by the two combined CultureTypes flags. InitializeLanguages
            // searches this array, so it must be assigned before that call.
            CultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
            IanaTimeZones = DateTimeHelper.GetIanaTimeZoneNames();

            // Each unit list is fetched again on every navigation. Its setter notifies only when a
            // different array instance arrives.
            PressureUnits = UnitInfo.GetUnits(UnitType.Pressure);
            TemperatureUnits = UnitInfo.GetUnits(UnitType.Temperature);
            LengthUnits = UnitInfo.GetUnits(UnitType.Length);
            ConductivityUnits = UnitInfo.GetUnits(UnitType.Conductivity);
            FlowUnits = UnitInfo.GetUnits(UnitType.Flow);
            VoltageUnits = UnitInfo.GetUnits(UnitType.Voltage);
            ForceUnits = UnitInfo.GetUnits(UnitType.Force);
            VolumeUnits = UnitInfo.GetUnits(UnitType.Volume);
            AreaUnits = UnitInfo.GetUnits(UnitType.Area);

            // Order matters here. InitializeLanguages reads CultureInfos set above, and
            // LoadDefaultValues runs last so the selections are made after the lists they are
            // chosen from exist.
            InitializeLanguages();
            LoadDefaultValues();
        }

        /// <summary>
        /// Nothing is saved or reset on leaving. Unsaved edits stay in this instance until the next
        /// NavigatedTo, Load or Cancel reloads from storage.
        /// </summary>
        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Shows "-" when no device is selected, so the binding never receives null.
        /// </summary>
        public string ConnectedDeviceId => ConnectedDevices.Instance.SelectedDevice?.Id ?? "-";

        /// <summary>
        /// Filled once in the constructor with every DeviceType value; the setter is private.
        /// </summary>
        public List<DeviceType> AllDeviceTypes
        {
            get => _allDeviceTypes;
            private set
            {
                if (Equals(_allDeviceTypes, value))
                    return;
                _allDeviceTypes = value;
                OnPropertyChanged();
            }
        }

        public DeviceType SelectedDeviceType
        {
            get => _selectedDeviceType;
            set
            {
                if (_selectedDeviceType == value)
                    return;
                _selectedDeviceType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built by InitializeLanguages. It can hold null elements for languages whose culture was
        /// not found in CultureInfos.
        /// </summary>
        public List<CultureInfo> AvailableLanguages
        {
            get => _availableLanguages;
            set
            {
                if (Equals(_availableLanguages, value))
                    return;
                _availableLanguages = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The decimal-count choices come from Globals. The property returns the shared array
        /// reference on every read.
        /// </summary>
        public int[] AmountOfDecimals => Globals.SettingsAmountOfDecimals;

        public string Title => Resources.Title_Settings;

        public ViewModelType ViewModelType => ViewModelType.Other;

        /// <summary>
        /// Each command getter builds a new RelayCommand on every read. Raising PropertyChanged
        /// with a command's name therefore makes a binding fetch a fresh instance. The generic
        /// parameter must match the CommandParameter the view passes, for example a CultureInfo for
        /// this command.
        /// </summary>
        public ICommand ChangeLanguageCommand => new RelayCommand<CultureInfo>(ChangeLanguage);
        public ICommand ChangeUnitCommand => new RelayCommand<UnitInfo>(ChangeUnit);
        public ICommand EditGlobalCustomChannelCommand => new RelayCommand(EditCustomChannelGlobal);
        public ICommand EditDeviceSpecificCustomChannelCommand => new RelayCommand<string>(EditCustomChannelDeviceSpecific);
        public ICommand RemoveDeviceSpecificCommand => new RelayCommand<string>(RemoveDeviceSpecific);
        public ICommand EditDeviceTypeSpecificCustomChannelCommand => new RelayCommand<DeviceType>(EditCustomChannelDeviceTypeSpecific);
        public ICommand RemoveDeviceTypeSpecificCommand => new RelayCommand<DeviceType>(RemoveDeviceTypeSpecific);

        /// <summary>
        /// Opens the channel-name editor for one device id. If the id has no override map yet, an
        /// empty one is created first, so a new id can be edited from the dialog. The entry exists
        /// only in this working copy until Save hands it to the channel-name service, and Cancel
        /// drops it again.
        /// </summary>
        private void EditCustomChannelDeviceSpecific(string deviceId)
        {
            if (!DeviceSpecificNames.ContainsKey(deviceId))
            {
                DeviceSpecificNames.Add(deviceId, new ObservableDictionary<ChannelType, string>());
            }

            // After the insertion above, this lookup always finds the entry. The dialog's view
            // model gets the map stored under the key, not a new one.
            if (!DeviceSpecificNames.TryGetValue(deviceId, out var channels))
                return;
            // Exactly one of the two scope flags is set here; the global editor clears both flags.
            var vm = new EditCustomChannelViewModel
            {
                DeviceId = deviceId,
                Channels = channels,
                IsDeviceSpecific = true,
                IsDeviceTypeSpecific = false
            };

            OpenCustomChannelDialog(vm);
        }

        /// <summary>
        /// Same flow as the per-device editor, keyed by DeviceType. A type without overrides gets
        /// an empty map first, so it can be edited from the dialog.
        /// </summary>
        private void EditCustomChannelDeviceTypeSpecific(DeviceType deviceType)
        {
            if (!DeviceTypeSpecificNames.ContainsKey(deviceType))
            {
                DeviceTypeSpecificNames.Add(deviceType, new ObservableDictionary<ChannelType, string>());
            }

            // Finds the entry either way because of the insertion above, and yields the stored map
            // for the dialog.
            if (!DeviceTypeSpecificNames.TryGetValue(deviceType, out var channels))
                return;

            var vm = new EditCustomChannelViewModel
            {
                DeviceType = deviceType,
                Channels = channels,
                IsDeviceSpecific = false,
                IsDeviceTypeSpecific = true
            };

            OpenCustomChannelDialog(vm);
        }

        /// <summary>
        /// Edits the global channel names. LoadDefaultValues always creates the GlobalString entry,
        /// so the early return happens only if GlobalNames has been replaced through its public
        /// setter with a map lacking that key.
        /// </summary>
        private void EditCustomChannelGlobal()
        {
            if (!GlobalNames.TryGetValue(GlobalString, out var channels))
                return;
            var vm = new EditCustomChannelViewModel
            {
                Channels = channels,
                IsDeviceSpecific = false,
                IsDeviceTypeSpecific = false
            };

            OpenCustomChannelDialog(vm);
        }

        /// <summary>
        /// Declared async void because it is called from command targets that have nothing to
        /// await. DialogHost.Show returns a task that completes when the dialog closes, so control
        /// goes back to the caller once the dialog is open. The view gets the passed view model as
        /// its DataContext, and Globals.RootDialog selects which DialogHost shows it.
        /// </summary>
        private async void OpenCustomChannelDialog(EditCustomChannelViewModel vm)
        {
            var view = new EditCustomChannelDialog
            {
                DataContext = vm
            };
            await DialogHost.Show(view, Globals.RootDialog, EditChannelDialogClosed);
        }

        /// <summary>
        /// Closing callback for DialogHost. It neither cancels the close nor reads the result, so
        /// every close of the editor goes through with no further action here.
        /// </summary>
        private void EditChannelDialogClosed(object sender, DialogClosingEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Removes a device's override map from the working copy, and the ContainsKey check makes
        /// an unknown id a no-op. The service keeps its entry until Save replaces the whole map.
        /// </summary>
        private void RemoveDeviceSpecific(string device)
        {
            if (DeviceSpecificNames.ContainsKey(device))
            {
                DeviceSpecificNames.Remove(device);
            }
        }

        /// <summary>
        /// Same as RemoveDeviceSpecific, keyed by DeviceType; an absent type is ignored.
        /// </summary>
        private void RemoveDeviceTypeSpecific(DeviceType deviceType)
        {
            if (DeviceTypeSpecificNames.ContainsKey(deviceType))
            {
                DeviceTypeSpecificNames.Remove(deviceType);
            }
        }


        /// <summary>
        /// Target of BackCommand. It leaves without saving, and the pending edits stay in this
        /// instance.
        /// </summary>
        private void NavigateBack()
        {
            _navigationService.GoBack();
        }

        /// <summary>
        /// Public reload entry point, with the same effect as Cancel: the working copy is rebuilt
        /// from storage.
        /// </summary>
        public void Load()
        {
            LoadDefaultValues();
        }

        /// <summary>
        /// For each supported language, takes the first culture whose Name contains the Globals
        /// constant and uses its neutral Parent, so a match named "fr-FR" yields "fr". The last
        /// entry keeps the specific culture instead of its parent. Contains is a case-sensitive
        /// substring test, so the first match in CultureInfos order wins. When nothing matches, the
        /// element is null instead of an exception, so the list always holds ten entries in this
        /// fixed order.
        /// </summary>
        public void InitializeLanguages()
        {
            AvailableLanguages = new List<CultureInfo>
            {
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureGerman))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureEnglish))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureDutch))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureFrench))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureItalian))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureSpanish))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CulturePolish))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureRussian))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureJapan))?.Parent,
                CultureInfos.FirstOrDefault(cult => cult.Name.Contains(Globals.CultureMandarin))
            };
        }

        /// <summary>
        /// Only changes the selection. The language is stored by Save, and nothing here changes the
        /// culture of the running UI.
        /// </summary>
        public void ChangeLanguage(CultureInfo cult)
        {
            SelectedLanguageCulture = cult;
        }

        /// <summary>
        /// Picking a predefined unit switches that type away from its custom unit. The flag is
        /// cleared first and the unit is set after, so the type's description text, notified by
        /// both setters, ends up describing the chosen predefined unit. A UnitType without a case
        /// here leaves everything unchanged.
        /// </summary>
        public void ChangeUnit(UnitInfo unit)
        {
            switch (unit.UnitType)
            {
                case UnitType.Pressure:
                    CustomPressureUnitEnabled = false;
                    SelectedPressureUnit = unit;
                    break;
                case UnitType.Length:
                    CustomLengthUnitEnabled = false;
                    SelectedLengthUnit = unit;
                    break;
                case UnitType.Temperature:
                    CustomTemperatureUnitEnabled = false;
                    SelectedTemperatureUnit = unit;
                    break;
                case UnitType.Conductivity:
                    CustomConductivityUnitEnabled = false;
                    SelectedConductivityUnit = unit;
                    break;
                case UnitType.Flow:
                    CustomFlowUnitEnabled = false;
                    SelectedFlowUnit = unit;
                    break;
                case UnitType.Voltage:
                    CustomVoltageUnitEnabled = false;
                    SelectedVoltageUnit = unit;
                    break;
                case UnitType.Force:
                    CustomForceUnitEnabled = false;
                    SelectedForceUnit = unit;
                    break;
                case UnitType.Volume:
                    CustomVolumeUnitEnabled = false;
                    SelectedVolumeUnit = unit;
                    break;
                case UnitType.Area:
                    CustomAreaUnitEnabled = false;
                    SelectedAreaUnit = unit;
                    break;
            }
        }

        /// <summary>
        /// Target of ResetCommand. It discards every edit by reloading from the settings store and
        /// the channel-name service.
        /// </summary>
        public void Cancel()
        {
            LoadDefaultValues();
        }

        /// <summary>
        /// Rebuilds the whole working state from storage; NavigatedTo, Load and Cancel all run
        /// this. Each assignment goes through a property setter, so bound controls are notified,
        /// and a setter stays silent when the value did not change.
        /// </summary>
        private void LoadDefaultValues()
        {
            // Reload re-reads the saved values and drops any unsaved in-memory changes to
            // Settings.Default. The values read below are therefore the last saved ones.
            Settings.Default.Reload();

            // Both cultures come straight from the store. A null stored culture leaves
            // ActualFormat empty.
            SelectedFormatCulture = Settings.Default.FormatCulture;
            SelectedLanguageCulture = Settings.Default.LanguageCulture;

            #region UnitSelection

            // A missing stored custom unit is replaced by an empty CustomUnit. This keeps the
            // Custom…Unit properties non-null after this block, so the event subscriptions below
            // always have an object to attach to.
            CustomPressureUnit = Settings.Default.CustomPressureUnitFactor ?? new CustomUnit();
            CustomTemperatureUnit = Settings.Default.CustomTemperatureUnitFactor ?? new CustomUnit();
            CustomLengthUnit = Settings.Default.CustomLengthUnitFactor ?? new CustomUnit();
            CustomConductivityUnit = Settings.Default.CustomConductivityUnitFactor ?? new CustomUnit();
            CustomFlowUnit = Settings.Default.CustomFlowUnitFactor ?? new CustomUnit();
            CustomVoltageUnit = Settings.Default.CustomVoltageUnitFactor ?? new CustomUnit();
            CustomForceUnit = Settings.Default.CustomForceUnitFactor ?? new CustomUnit();
            CustomVolumeUnit = Settings.Default.CustomVolumeUnitFactor ?? new CustomUnit();
            CustomAreaUnit = Settings.Default.CustomAreaUnitFactor ?? new CustomUnit();

            // A type counts as using its custom unit when the stored custom unit's FullName equals
            // the FullName of UnitInfo.CurrentUnit for that type. The ?. makes a missing current
            // unit compare as null, and null on both sides counts as equal. These flags must be
            // set before the selected units below, which depend on them.
            CustomPressureUnitEnabled = CustomPressureUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Pressure)?.FullName;
            CustomTemperatureUnitEnabled = CustomTemperatureUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Temperature)?.FullName;
            CustomLengthUnitEnabled = CustomLengthUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Length)?.FullName;
            CustomConductivityUnitEnabled = CustomConductivityUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Conductivity)?.FullName;
            CustomFlowUnitEnabled = CustomFlowUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Flow)?.FullName;
            CustomVoltageUnitEnabled = CustomVoltageUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Voltage)?.FullName;
            CustomForceUnitEnabled = CustomForceUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Force)?.FullName;
            CustomVolumeUnitEnabled = CustomVolumeUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Volume)?.FullName;
            CustomAreaUnitEnabled = CustomAreaUnit?.FullName == UnitInfo.CurrentUnit(UnitType.Area)?.FullName;

            // Raises the description text again when a field inside a custom unit changes, such as
            // its Factor, so the "1 bar = …" line follows edits made in place. The Custom…Unit
            // setters only cover replacing the whole object. Each run of this method subscribes to
            // the objects it has just assigned.
            CustomPressureUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedPressureUnitText));
            CustomTemperatureUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedTemperatureUnitText));
            CustomLengthUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedLengthUnitText));
            CustomConductivityUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedConductivityUnitText));
            CustomFlowUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedFlowUnitText));
            CustomVoltageUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedVoltageUnitText));
            CustomForceUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedForceUnitText));
            CustomVolumeUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedVolumeUnitText));
            CustomAreaUnit.PropertyChanged += (e, a) => OnPropertyChanged(nameof(SelectedAreaUnitText));


            // With the custom unit in effect, the predefined selector gets the first list entry
            // (null for an empty list) as a placeholder. Otherwise it shows the unit currently in
            // effect. The text properties choose custom or selected by the flag, so the
            // placeholder never appears in the description.
            SelectedPressureUnit = CustomPressureUnitEnabled ? UnitInfo.GetUnits(UnitType.Pressure).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Pressure);
            SelectedTemperatureUnit = CustomTemperatureUnitEnabled ? UnitInfo.GetUnits(UnitType.Temperature).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Temperature);
            SelectedLengthUnit = CustomLengthUnitEnabled ? UnitInfo.GetUnits(UnitType.Length).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Length);
            SelectedConductivityUnit = CustomConductivityUnitEnabled ? UnitInfo.GetUnits(UnitType.Conductivity).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Conductivity);
            SelectedFlowUnit = CustomFlowUnitEnabled ? UnitInfo.GetUnits(UnitType.Flow).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Flow);
            SelectedVoltageUnit = CustomVoltageUnitEnabled ? UnitInfo.GetUnits(UnitType.Voltage).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Voltage);
            SelectedForceUnit = CustomForceUnitEnabled ? UnitInfo.GetUnits(UnitType.Force).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Force);
            SelectedVolumeUnit = CustomVolumeUnitEnabled ? UnitInfo.GetUnits(UnitType.Volume).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Volume);
            SelectedAreaUnit = CustomAreaUnitEnabled ? UnitInfo.GetUnits(UnitType.Area).FirstOrDefault() : UnitInfo.CurrentUnit(UnitType.Area);

            #endregion

            #region DecimalSelection
            // Decimal counts are copied as stored, with no check against the AmountOfDecimals
            // choices.
            SelectedPressureDecimals = Settings.Default.PressureDecimals;
            SelectedTemperatureDecimals = Settings.Default.TemperatureDecimals;
            SelectedLengthDecimals = Settings.Default.LengthDecimals;
            SelectedConductivityDecimals = Settings.Default.ConductivityDecimals;
            SelectedFlowDecimals = Settings.Default.FlowDecimals;
            SelectedVoltageDecimals = Settings.Default.VoltageDecimals;
            SelectedForceDecimals = Settings.Default.ForceDecimals;
            SelectedVolumeDecimals = Settings.Default.VolumeDecimals;
            SelectedAreaDecimals = Settings.Default.AreaDecimals;
            #endregion

            #region TimeZone
            // The stored IANA name; TimeZoneNotLocal is recomputed from it each time it is read.
            SelectedIanaTimeZone = Settings.Default.IanaTimeZoneName;
            #endregion

            #region RecordLocation

            // The records folder as stored. OpenFileExplorer can replace it, and Save writes it
            // back.
            RecordsLocation = Settings.Default.SaveRecordPath;

            #endregion

            #region ChannelSettings

            // New observable maps are built on every load, so the setters always receive a
            // different instance and notify. DeepClone copies the service's dictionaries first, so
            // editing or removing entries here never touches the service's own maps before Save.
            DeviceSpecificNames = new ObservableDictionary<string, ObservableDictionary<ChannelType, string>>();
            var devSp = _channelNameService.DeviceSpecificNames.DeepClone();
            foreach (var dev in devSp)
            {
                // The mapper turns each plain inner map into an ObservableDictionary for binding;
                // Save uses the return mapper for the opposite direction.
                DeviceSpecificNames.Add(dev.Key, _channelTypeKeyMapper.Map(dev.Value));
            }

            DeviceTypeSpecificNames = new ObservableDictionary<DeviceType, ObservableDictionary<ChannelType, string>>();
            var devTySp = _channelNameService.DeviceTypeSpecificNames.DeepClone();
            foreach (var devTy in devTySp)
            {
                DeviceTypeSpecificNames.Add(devTy.Key, _channelTypeKeyMapper.Map(devTy.Value));
            }

            // The global map is wrapped under GlobalString, and Save reads it back through the
            // same key.
            GlobalNames = new ObservableDictionary<string, ObservableDictionary<ChannelType, string>>
            {
                [GlobalString] = _channelTypeKeyMapper.Map(_channelNameService.GlobalNames.DeepClone())
            };

            #endregion

        }

        /// <summary>
        /// Starts a new process from the application's assembly location and then asks the current
        /// application to shut down. It is reached only through the click action of the
        /// notification that Save shows.
        /// </summary>
        private void RestartDatasuite()
        {
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shows a Windows Forms folder picker, disposed by the using block. Only an OK result
        /// replaces RecordsLocation, so cancelling keeps the previous path.
        /// </summary>
        private void OpenFileExplorer()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    RecordsLocation = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Working copy of the per-device overrides, keyed by device id. Replacing the map also
        /// raises the edit, remove, save and reset command names. Because each read of those
        /// properties creates a new command, the bound buttons get fresh instances.
        /// </summary>
        public ObservableDictionary<string, ObservableDictionary<ChannelType, string>> DeviceSpecificNames
        {
            get => _deviceSpecificNames;
            set
            {
                if (Equals(_deviceSpecificNames, value))
                    return;
                _deviceSpecificNames = value;
                OnPropertyChanged(nameof(EditDeviceSpecificCustomChannelCommand));
                OnPropertyChanged(nameof(RemoveDeviceSpecificCommand));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Working copy of the per-device-type overrides. It follows the same notification pattern
        /// as DeviceSpecificNames, with the device-type commands.
        /// </summary>
        public ObservableDictionary<DeviceType, ObservableDictionary<ChannelType, string>> DeviceTypeSpecificNames
        {
            get => _deviceTypeSpecificNames;
            set
            {
                if (Equals(_deviceTypeSpecificNames, value))
                    return;
                _deviceTypeSpecificNames = value;
                OnPropertyChanged(nameof(EditDeviceTypeSpecificCustomChannelCommand));
                OnPropertyChanged(nameof(RemoveDeviceTypeSpecificCommand));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds only the GlobalString entry. Replacing it notifies the global edit command and
        /// SaveCommand, but not ResetCommand.
        /// </summary>
        public ObservableDictionary<string, ObservableDictionary<ChannelType, string>> GlobalNames
        {
            get => _globalNames;
            set
            {
                if (Equals(_globalNames, value))
                    return;
                _globalNames = value;
                OnPropertyChanged(nameof(EditGlobalCustomChannelCommand));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The two culture setters also raise this name, which makes controls bound to the array
        /// read it again.
        /// </summary>
        public CultureInfo[] CultureInfos
        {
            get => _cultureInfos;
            set
            {
                if (Equals(_cultureInfos, value))
                    return;
                _cultureInfos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Culture used for number and date formatting. A change also refreshes ActualFormat, the
        /// preview computed from it.
        /// </summary>
        public CultureInfo SelectedFormatCulture
        {
            get => _selectedFormatCulture;
            set
            {
                if (Equals(_selectedFormatCulture, value))
                    return;
                _selectedFormatCulture = value;
                OnPropertyChanged(nameof(CultureInfos));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ActualFormat));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The UI language to store. Save writes it as it stands, and a change only notifies.
        /// </summary>
        public CultureInfo SelectedLanguageCulture
        {
            get => _selectedLanguageCulture;
            set
            {
                if (Equals(_selectedLanguageCulture, value))
                    return;
                _selectedLanguageCulture = value;
                OnPropertyChanged(nameof(CultureInfos));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IANA zone names offered for selection, filled in NavigatedTo.
        /// </summary>
        public ICollection<string> IanaTimeZones
        {
            get => _ianaTimeZones;
            set
            {
                if (Equals(_ianaTimeZones, value))
                    return;
                _ianaTimeZones = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The predefined units of one type. The list setters in this group notify only for a
        /// different array instance, since Equals compares arrays by reference.
        /// </summary>
        public UnitInfo[] PressureUnits
        {
            get => _pressureUnits;
            set
            {
                if (Equals(_pressureUnits, value))
                    return;
                _pressureUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] TemperatureUnits
        {
            get => _temperatureUnits;
            set
            {
                if (Equals(_temperatureUnits, value))
                    return;
                _temperatureUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] LengthUnits
        {
            get => _lengthUnits;
            set
            {
                if (Equals(_lengthUnits, value))
                    return;
                _lengthUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] ConductivityUnits
        {
            get => _conductivityUnits;
            set
            {
                if (Equals(_conductivityUnits, value))
                    return;
                _conductivityUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] FlowUnits
        {
            get => _flowUnits;
            set
            {
                if (Equals(_flowUnits, value))
                    return;
                _flowUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] VoltageUnits
        {
            get => _voltageUnits;
            set
            {
                if (Equals(_voltageUnits, value))
                    return;
                _voltageUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] ForceUnits
        {
            get => _forceUnits;
            set
            {
                if (Equals(_forceUnits, value))
                    return;
                _forceUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] VolumeUnits
        {
            get => _volumeUnits;
            set
            {
                if (Equals(_volumeUnits, value))
                    return;
                _volumeUnits = value;
                OnPropertyChanged();
            }
        }

        public UnitInfo[] AreaUnits
        {
            get => _areaUnits;
            set
            {
                if (Equals(_areaUnits, value))
                    return;
                _areaUnits = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Decimal count for pressure values. The eight setters below follow the same pattern, and
        /// each also raises SaveCommand so the save button is re-read.
        /// </summary>
        public int SelectedPressureDecimals
        {
            get => _selectedPressureDecimals;
            set
            {
                if (_selectedPressureDecimals == value)
                    return;
                _selectedPressureDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedTemperatureDecimals
        {
            get => _selectedTemperatureDecimals;
            set
            {
                if (_selectedTemperatureDecimals == value)
                    return;
                _selectedTemperatureDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedLengthDecimals
        {
            get => _selectedLengthDecimals;
            set
            {
                if (_selectedLengthDecimals == value)
                    return;
                _selectedLengthDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedConductivityDecimals
        {
            get => _selectedConductivityDecimals;
            set
            {
                if (_selectedConductivityDecimals == value)
                    return;
                _selectedConductivityDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedFlowDecimals
        {
            get => _selectedFlowDecimals;
            set
            {
                if (_selectedFlowDecimals == value)
                    return;
                _selectedFlowDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedVoltageDecimals
        {
            get => _selectedVoltageDecimals;
            set
            {
                if (_selectedVoltageDecimals == value)
                    return;
                _selectedVoltageDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedForceDecimals
        {
            get => _selectedForceDecimals;
            set
            {
                if (_selectedForceDecimals == value)
                    return;
                _selectedForceDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedVolumeDecimals
        {
            get => _selectedVolumeDecimals;
            set
            {
                if (_selectedVolumeDecimals == value)
                    return;
                _selectedVolumeDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }

        public int SelectedAreaDecimals
        {
            get => _selectedAreaDecimals;
            set
            {
                if (_selectedAreaDecimals == value)
                    return;
                _selectedAreaDecimals = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The predefined pressure unit. Besides its own name it notifies the unit list,
        /// SaveCommand and the description text, which reads this unit while the custom flag is
        /// off.
        /// </summary>
        public UnitInfo SelectedPressureUnit
        {
            get => _selectedPressureUnit;
            set
            {
                if (Equals(_selectedPressureUnit, value))
                    return;
                _selectedPressureUnit = value;
                OnPropertyChanged(nameof(PressureUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedPressureUnitText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as SelectedPressureUnit, for temperature; the remaining Selected…Unit
        /// properties repeat it per type.
        /// </summary>
        public UnitInfo SelectedTemperatureUnit
        {
            get => _selectedTemperatureUnit;
            set
            {
                if (Equals(_selectedTemperatureUnit, value))
                    return;
                _selectedTemperatureUnit = value;
                OnPropertyChanged(nameof(TemperatureUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedTemperatureUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedLengthUnit
        {
            get => _selectedLengthUnit;
            set
            {
                if (Equals(_selectedLengthUnit, value))
                    return;
                _selectedLengthUnit = value;
                OnPropertyChanged(nameof(LengthUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedLengthUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedConductivityUnit
        {
            get => _selectedConductivityUnit;
            set
            {
                if (Equals(_selectedConductivityUnit, value))
                    return;
                _selectedConductivityUnit = value;
                OnPropertyChanged(nameof(ConductivityUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedConductivityUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedFlowUnit
        {
            get => _selectedFlowUnit;
            set
            {
                if (Equals(_selectedFlowUnit, value))
                    return;
                _selectedFlowUnit = value;
                OnPropertyChanged(nameof(FlowUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedFlowUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedVoltageUnit
        {
            get => _selectedVoltageUnit;
            set
            {
                if (Equals(_selectedVoltageUnit, value))
                    return;
                _selectedVoltageUnit = value;
                OnPropertyChanged(nameof(VoltageUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedVoltageUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedForceUnit
        {
            get => _selectedForceUnit;
            set
            {
                if (Equals(_selectedForceUnit, value))
                    return;
                _selectedForceUnit = value;
                OnPropertyChanged(nameof(ForceUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedForceUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedVolumeUnit
        {
            get => _selectedVolumeUnit;
            set
            {
                if (Equals(_selectedVolumeUnit, value))
                    return;
                _selectedVolumeUnit = value;
                OnPropertyChanged(nameof(VolumeUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedVolumeUnitText));
                OnPropertyChanged();
            }
        }

        public UnitInfo SelectedAreaUnit
        {
            get => _selectedAreaUnit;
            set
            {
                if (Equals(_selectedAreaUnit, value))
                    return;
                _selectedAreaUnit = value;
                OnPropertyChanged(nameof(AreaUnits));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(SelectedAreaUnitText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the custom pressure unit refreshes its description text. Changes inside the
        /// object are forwarded by the handler attached in LoadDefaultValues, and only objects
        /// assigned there get that handler.
        /// </summary>
        public CustomUnit CustomPressureUnit
        {
            get => _customPressureUnit;
            set
            {
                if (Equals(_customPressureUnit, value))
                    return;
                _customPressureUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedPressureUnitText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as CustomPressureUnit, for temperature; the remaining Custom…Unit
        /// properties repeat it per type.
        /// </summary>
        public CustomUnit CustomTemperatureUnit
        {
            get => _customTemperatureUnit;
            set
            {
                if (Equals(_customTemperatureUnit, value))
                    return;
                _customTemperatureUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedTemperatureUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomLengthUnit
        {
            get => _customLengthUnit;
            set
            {
                if (Equals(_customLengthUnit, value))
                    return;
                _customLengthUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedLengthUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomConductivityUnit
        {
            get => _customConductivityUnit;
            set
            {
                if (Equals(_customConductivityUnit, value))
                    return;
                _customConductivityUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedConductivityUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomFlowUnit
        {
            get => _customFlowUnit;
            set
            {
                if (Equals(_customFlowUnit, value))
                    return;
                _customFlowUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedFlowUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomVoltageUnit
        {
            get => _customVoltageUnit;
            set
            {
                if (Equals(_customVoltageUnit, value))
                    return;
                _customVoltageUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedVoltageUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomForceUnit
        {
            get => _customForceUnit;
            set
            {
                if (Equals(_customForceUnit, value))
                    return;
                _customForceUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedForceUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomVolumeUnit
        {
            get => _customVolumeUnit;
            set
            {
                if (Equals(_customVolumeUnit, value))
                    return;
                _customVolumeUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedVolumeUnitText));
                OnPropertyChanged();
            }
        }

        public CustomUnit CustomAreaUnit
        {
            get => _customAreaUnit;
            set
            {
                if (Equals(_customAreaUnit, value))
                    return;
                _customAreaUnit = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedAreaUnitText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when the custom pressure unit is the one in effect. It decides which unit Save
        /// stores and which one the description shows, and ChangeUnit clears it when a predefined
        /// unit is picked.
        /// </summary>
        public bool CustomPressureUnitEnabled
        {
            get => _customPressureUnitEnabled;
            set
            {
                if (_customPressureUnitEnabled == value)
                    return;
                _customPressureUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedPressureUnitText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same role as CustomPressureUnitEnabled, for temperature; the remaining flags repeat it
        /// per type.
        /// </summary>
        public bool CustomTemperatureUnitEnabled
        {
            get => _customTemperatureUnitEnabled;
            set
            {
                if (_customTemperatureUnitEnabled == value)
                    return;
                _customTemperatureUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedTemperatureUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomLengthUnitEnabled
        {
            get => _customLengthUnitEnabled;
            set
            {
                if (_customLengthUnitEnabled == value)
                    return;
                _customLengthUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedLengthUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomConductivityUnitEnabled
        {
            get => _customConductivityUnitEnabled;
            set
            {
                if (_customConductivityUnitEnabled == value)
                    return;
                _customConductivityUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedConductivityUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomFlowUnitEnabled
        {
            get => _customFlowUnitEnabled;
            set
            {
                if (_customFlowUnitEnabled == value)
                    return;
                _customFlowUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedFlowUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomVoltageUnitEnabled
        {
            get => _customVoltageUnitEnabled;
            set
            {
                if (_customVoltageUnitEnabled == value)
                    return;
                _customVoltageUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedVoltageUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomForceUnitEnabled
        {
            get => _customForceUnitEnabled;
            set
            {
                if (_customForceUnitEnabled == value)
                    return;
                _customForceUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedForceUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomVolumeUnitEnabled
        {
            get => _customVolumeUnitEnabled;
            set
            {
                if (_customVolumeUnitEnabled == value)
                    return;
                _customVolumeUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedVolumeUnitText));
                OnPropertyChanged();
            }
        }

        public bool CustomAreaUnitEnabled
        {
            get => _customAreaUnitEnabled;
            set
            {
                if (_customAreaUnitEnabled == value)
                    return;
                _customAreaUnitEnabled = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ResetCommand));
                OnPropertyChanged(nameof(SelectedAreaUnitText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// States what one bar equals in the unit in effect, as Factor plus Offset. With Factor
        /// 14.5, Offset 0 and ShortName "psi" it reads "1 bar = 14.5 psi". When the chosen unit is
        /// null, the ?. operands make the sum and the name null, so both print as empty. The number
        /// is formatted with the current culture.
        /// </summary>
        public string SelectedPressureUnitText
        {
            get
            {
                var fullString =
                    CustomPressureUnitEnabled
                        ? $"1 bar = {CustomPressureUnit?.Factor + CustomPressureUnit?.Offset} {CustomPressureUnit?.ShortName}"
                        : $"1 bar = {SelectedPressureUnit?.Factor + SelectedPressureUnit?.Offset} {SelectedPressureUnit?.ShortName}";
                return fullString;


            }
        }

        /// <summary>
        /// The offset is why the sum is shown: one degree maps to 1 × Factor + Offset. With Factor
        /// 1.8, Offset 32 and ShortName "°F" this gives 1.8 + 32 = 33.8, so the text reads "1 °C =
        /// 33.8 °F".
        /// </summary>
        public string SelectedTemperatureUnitText
        {
            get
            {
                var fullString =
                    CustomTemperatureUnitEnabled
                        ? $"1 °C = {CustomTemperatureUnit?.Factor + CustomTemperatureUnit?.Offset} {CustomTemperatureUnit?.ShortName}"
                        : $"1 °C = {SelectedTemperatureUnit?.Factor + SelectedTemperatureUnit?.Offset} {SelectedTemperatureUnit?.ShortName}";
                return fullString;
            }
        }

        /// <summary>
        /// Same rule for length. Factor 1000, Offset 0 and ShortName "mm" read "1 m = 1000 mm".
        /// </summary>
        public string SelectedLengthUnitText
        {
            get
            {
                var fullString =
                    CustomLengthUnitEnabled
                        ? $"1 m = {CustomLengthUnit?.Factor + CustomLengthUnit?.Offset} {CustomLengthUnit?.ShortName}"
                        : $"1 m = {SelectedLengthUnit?.Factor + SelectedLengthUnit?.Offset} {SelectedLengthUnit?.ShortName}";
                return fullString;
            }
        }

        /// <summary>
        /// Same rule for conductivity. Factor 1000 and ShortName "µS/cm" read "1 mS/cm = 1000
        /// µS/cm".
        /// </summary>
        public string SelectedConductivityUnitText
        {
            get
            {
                var fullString =
                    CustomConductivityUnitEnabled
                        ? $"1 mS/cm = {CustomConductivityUnit?.Factor + CustomConductivityUnit?.Offset} {CustomConductivityUnit?.ShortName}"
                        : $"1 mS/cm = {SelectedConductivityUnit?.Factor + SelectedConductivityUnit?.Offset} {SelectedConductivityUnit?.ShortName}";
                return fullString;
            }
        }

        /// <summary>
        /// Same rule for flow, on one line. Factor 3600 and ShortName "m^3/h" read "1 m^3/s = 3600
        /// m^3/h".
        /// </summary>
        public string SelectedFlowUnitText
        {
            get
            {
                var fullString =
                    CustomFlowUnitEnabled ? $"1 m^3/s = {CustomFlowUnit?.Factor + CustomFlowUnit?.Offset} {CustomFlowUnit?.ShortName}" : $"1 m^3/s = {SelectedFlowUnit?.Factor + SelectedFlowUnit?.Offset} {SelectedFlowUnit?.ShortName}";
                return fullString;

            }
        }

        /// <summary>
        /// Same rule for voltage. Factor 1000 and ShortName "mV" read "1 V = 1000 mV".
        /// </summary>
        public string SelectedVoltageUnitText
        {
            get
            {
                var fullString =
                    CustomVoltageUnitEnabled
                        ? $"1 V = {CustomVoltageUnit?.Factor + CustomVoltageUnit?.Offset} {CustomVoltageUnit?.ShortName}"
                        : $"1 V = {SelectedVoltageUnit?.Factor + SelectedVoltageUnit?.Offset} {SelectedVoltageUnit?.ShortName}";

                return fullString;
            }
        }

        /// <summary>
        /// Same rule for force. Factor 0.001 and ShortName "kN" read "1 N = 0.001 kN".
        /// </summary>
        public string SelectedForceUnitText
        {
            get
            {
                var fullString =
                    CustomForceUnitEnabled
                        ? $"1 N = {CustomForceUnit?.Factor + CustomForceUnit?.Offset} {CustomForceUnit?.ShortName}"
                        : $"1 N = {SelectedForceUnit?.Factor + SelectedForceUnit?.Offset} {SelectedForceUnit?.ShortName}";
                return fullString;
            }
        }

        /// <summary>
        /// Same rule for volume. Factor 1000 and ShortName "l" read "1 m^3 = 1000 l".
        /// </summary>
        public string SelectedVolumeUnitText
        {
            get
            {
                var fullString =
                    CustomVolumeUnitEnabled
                        ? $"1 m^3 = {CustomVolumeUnit?.Factor + CustomVolumeUnit?.Offset} {CustomVolumeUnit?.ShortName}"
                        : $"1 m^3 = {SelectedVolumeUnit?.Factor + SelectedVolumeUnit?.Offset} {SelectedVolumeUnit?.ShortName}";
                return fullString;
            }
        }

        /// <summary>
        /// Same rule for area. Factor 10000 and ShortName "cm^2" read "1 m^2 = 10000 cm^2".
        /// </summary>
        public string SelectedAreaUnitText
        {
            get
            {
                var fullString =
                    CustomAreaUnitEnabled
                        ? $"1 m^2 = {CustomAreaUnit?.Factor + CustomAreaUnit?.Offset} {CustomAreaUnit?.ShortName}"
                        : $"1 m^2 = {SelectedAreaUnit?.Factor + SelectedAreaUnit?.Offset} {SelectedAreaUnit?.ShortName}";
                return fullString;
            }
        }

        /// <summary>
        /// string.Equals compares ordinally, so names that differ only in case count as different
        /// and notify. A change also refreshes TimeZoneNotLocal.
        /// </summary>
        public string SelectedIanaTimeZone
        {
            get => _selectedIanaTimeZone;
            set
            {
                if (string.Equals(_selectedIanaTimeZone, value))
                    return;
                _selectedIanaTimeZone = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(TimeZoneNotLocal));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The label and the local system zone name are joined with no separator, so any spacing
        /// must come from the resource string.
        /// </summary>
        public string LocalTimeZone => Resources.Label_LocalTimezone + DateTimeHelper.GetLocalSystemIanaTimeZoneName();

        /// <summary>
        /// Recomputed from the system zone on every read. A null selection compares unequal to any
        /// non-null local name, which makes this true.
        /// </summary>
        public bool TimeZoneNotLocal => SelectedIanaTimeZone != DateTimeHelper.GetLocalSystemIanaTimeZoneName();

        /// <summary>
        /// Preview of the chosen format culture: DateTime.Now in the culture's general date/time
        /// pattern, followed by 123.45 in its number format. A culture with a comma decimal
        /// separator shows "123,45". The time is taken when a binding reads the property, which
        /// follows a change of SelectedFormatCulture. With no culture the text is empty.
        /// </summary>
        public string ActualFormat => SelectedFormatCulture != null ? $"{Resources.Label_ActualFormat}: {DateTime.Now.ToString(SelectedFormatCulture.DateTimeFormat)}   {123.45.ToString(SelectedFormatCulture.NumberFormat)}" : string.Empty;

        /// <summary>
        /// Folder for records, written to SaveRecordPath by Save. The ordinal comparison means a
        /// case-only change still notifies.
        /// </summary>
        public string RecordsLocation
        {
            get => _recordsLocation;
            set
            {
                if (string.Equals(_recordsLocation, value))
                    return;
                _recordsLocation = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged();
            }
        }


        #region FormButtons

        /// <summary>
        /// Fixed values: the form reports no pending changes, allows saving and disallows going
        /// back, whatever the edits are.
        /// </summary>
        public bool IsDirty => false;

        public bool CanSave => true;

        public bool CanGoBack => false;

        /// <summary>
        /// Creates a new command on every read, like the other command getters. Setters raise this
        /// name so the save button gets a fresh instance.
        /// </summary>
        public ICommand SaveCommand => new RelayCommand(Save);

        /// <summary>
        /// Reset runs Cancel, which reloads everything from storage.
        /// </summary>
        public ICommand ResetCommand => new RelayCommand(Cancel);

        /// <summary>
        /// Runs NavigateBack; it is separate from CanGoBack, which stays false.
        /// </summary>
        public ICommand BackCommand => new RelayCommand(NavigateBack);

        /// <summary>
        /// Opens the folder picker, which updates RecordsLocation only on OK.
        /// </summary>
        public ICommand OpenFileExplorerCommand => new RelayCommand(OpenFileExplorer);

        #endregion



        /// <summary>
        /// Saves the working copy. Every Settings.Default property is assigned before the single
        /// Settings.Default.Save call. The channel names then go to the channel-name service, and a
        /// notification offers a restart.
        /// </summary>
        public void Save()
        {
            Settings.Default.FormatCulture = SelectedFormatCulture;
            Settings.Default.LanguageCulture = SelectedLanguageCulture;
            // Stores the FullName of the unit in effect: the custom unit's when its flag is on,
            // otherwise the selected predefined unit's. The selected unit must be non-null for
            // every type whose flag is off, because FullName is read without ?. here. On the next
            // load, LoadDefaultValues recognises the custom case by comparing this name with
            // UnitInfo.CurrentUnit.
            Settings.Default.PressureUnit = CustomPressureUnitEnabled ? CustomPressureUnit.FullName : SelectedPressureUnit.FullName;
            Settings.Default.TemperatureUnit = CustomTemperatureUnitEnabled ? CustomTemperatureUnit.FullName : SelectedTemperatureUnit.FullName;
            Settings.Default.LengthUnit = CustomLengthUnitEnabled ? CustomLengthUnit.FullName : SelectedLengthUnit.FullName;
            Settings.Default.ConductivityUnit = CustomConductivityUnitEnabled ? CustomConductivityUnit.FullName : SelectedConductivityUnit.FullName;
            Settings.Default.FlowUnit = CustomFlowUnitEnabled ? CustomFlowUnit.FullName : SelectedFlowUnit.FullName;
            Settings.Default.VoltageUnit = CustomVoltageUnitEnabled ? CustomVoltageUnit.FullName : SelectedVoltageUnit.FullName;
            Settings.Default.ForceUnit = CustomForceUnitEnabled ? CustomForceUnit.FullName : SelectedForceUnit.FullName;
            Settings.Default.VolumeUnit = CustomVolumeUnitEnabled ? CustomVolumeUnit.FullName : SelectedVolumeUnit.FullName;
            Settings.Default.AreaUnit = CustomAreaUnitEnabled ? CustomAreaUnit.FullName : SelectedAreaUnit.FullName;

            // Custom unit objects are stored whatever their flags say. A custom definition
            // therefore survives switching to a predefined unit and is offered again on the next
            // load.
            Settings.Default.CustomPressureUnitFactor = CustomPressureUnit;
            Settings.Default.CustomTemperatureUnitFactor = CustomTemperatureUnit;
            Settings.Default.CustomLengthUnitFactor = CustomLengthUnit;
            Settings.Default.CustomConductivityUnitFactor = CustomConductivityUnit;
            Settings.Default.CustomFlowUnitFactor = CustomFlowUnit;
            Settings.Default.CustomVoltageUnitFactor = CustomVoltageUnit;
            Settings.Default.CustomForceUnitFactor = CustomForceUnit;
            Settings.Default.CustomVolumeUnitFactor = CustomVolumeUnit;
            Settings.Default.CustomAreaUnitFactor = CustomAreaUnit;

            // Decimal counts are stored as selected, with no range check.
            Settings.Default.PressureDecimals = SelectedPressureDecimals;
            Settings.Default.TemperatureDecimals = SelectedTemperatureDecimals;
            Settings.Default.LengthDecimals = SelectedLengthDecimals;
            Settings.Default.ConductivityDecimals = SelectedConductivityDecimals;
            Settings.Default.FlowDecimals = SelectedFlowDecimals;
            Settings.Default.VoltageDecimals = SelectedVoltageDecimals;
            Settings.Default.ForceDecimals = SelectedForceDecimals;
            Settings.Default.VolumeDecimals = SelectedVolumeDecimals;
            Settings.Default.AreaDecimals = SelectedAreaDecimals;
            Settings.Default.IanaTimeZoneName = SelectedIanaTimeZone;
            Settings.Default.SaveRecordPath = RecordsLocation;
            // Writes the assigned values to the settings store. The channel names below are not
            // part of this store and go to the channel-name service.
            Settings.Default.Save();

            // Fresh plain dictionaries are built and assigned as whole maps, so entries removed in
            // the view are absent from what the service receives. The keys come from a dictionary,
            // so Add never meets a duplicate.
            var devSpecNames = new Dictionary<string, Dictionary<ChannelType, string>>();
            foreach (var dev in DeviceSpecificNames)
            {
                devSpecNames.Add(dev.Key, _channelTypeKeyReturnMapper.Map(dev.Value));
            }

            _channelNameService.DeviceSpecificNames = devSpecNames;

            // Same conversion for the device-type overrides, using the return mapper on each inner
            // map.
            var devTySpecNames = new Dictionary<DeviceType, Dictionary<ChannelType, string>>();
            foreach (var dev in DeviceTypeSpecificNames)
            {
                devTySpecNames.Add(dev.Key, _channelTypeKeyReturnMapper.Map(dev.Value));
            }

            _channelNameService.DeviceTypeSpecificNames = devTySpecNames;

            // Needs the GlobalString entry, which LoadDefaultValues always creates.
            _channelNameService.GlobalNames = _channelTypeKeyReturnMapper.Map(GlobalNames[GlobalString]);

            // Clicking the success notification runs RestartDatasuite; the restart happens only on
            // that click.
            _notificationService.ShowClickSuccess(Resources.Label_Success, Resources.Label_ClickToRestartAndApply, x => RestartDatasuite());
        }

        #region Bindings

        /// <summary>
        /// Backing fields for the bound properties. Assign through the properties, not these
        /// fields, so PropertyChanged fires and the dependent names are notified.
        /// </summary>
        private List<DeviceType> _allDeviceTypes;
        private DeviceType _selectedDeviceType;
        private List<CultureInfo> _availableLanguages;
        private ObservableDictionary<string, ObservableDictionary<ChannelType, string>> _deviceSpecificNames;
        private ObservableDictionary<DeviceType, ObservableDictionary<ChannelType, string>> _deviceTypeSpecificNames;
        private ObservableDictionary<string, ObservableDictionary<ChannelType, string>> _globalNames;
        private CultureInfo[] _cultureInfos;
        private CultureInfo _selectedFormatCulture;
        private CultureInfo _selectedLanguageCulture;
        private ICollection<string> _ianaTimeZones;

        /// <summary>
        /// Option arrays fetched in NavigatedTo, one per unit type.
        /// </summary>
        private UnitInfo[] _pressureUnits;
        private UnitInfo[] _temperatureUnits;
        private UnitInfo[] _lengthUnits;
        private UnitInfo[] _conductivityUnits;
        private UnitInfo[] _flowUnits;
        private UnitInfo[] _voltageUnits;
        private UnitInfo[] _forceUnits;
        private UnitInfo[] _volumeUnits;
        private UnitInfo[] _areaUnits;

        /// <summary>
        /// Decimal counts per unit type, loaded from and saved to Settings.Default.
        /// </summary>
        private int _selectedPressureDecimals;
        private int _selectedTemperatureDecimals;
        private int _selectedLengthDecimals;
        private int _selectedConductivityDecimals;
        private int _selectedFlowDecimals;
        private int _selectedVoltageDecimals;
        private int _selectedForceDecimals;
        private int _selectedVolumeDecimals;
        private int _selectedAreaDecimals;

        /// <summary>
        /// Predefined units chosen per type. Each one is a placeholder while the matching custom
        /// flag is on.
        /// </summary>
        private UnitInfo _selectedPressureUnit;
        private UnitInfo _selectedTemperatureUnit;
        private UnitInfo _selectedLengthUnit;
        private UnitInfo _selectedConductivityUnit;
        private UnitInfo _selectedFlowUnit;
        private UnitInfo _selectedVoltageUnit;
        private UnitInfo _selectedForceUnit;
        private UnitInfo _selectedVolumeUnit;
        private UnitInfo _selectedAreaUnit;

        /// <summary>
        /// Custom unit definitions per type. LoadDefaultValues never leaves them null.
        /// </summary>
        private CustomUnit _customPressureUnit;
        private CustomUnit _customTemperatureUnit;
        private CustomUnit _customLengthUnit;
        private CustomUnit _customConductivityUnit;
        private CustomUnit _customFlowUnit;
        private CustomUnit _customVoltageUnit;
        private CustomUnit _customForceUnit;
        private CustomUnit _customVolumeUnit;
        private CustomUnit _customAreaUnit;

        /// <summary>
        /// Per-type flags choosing the custom unit over the predefined one.
        /// </summary>
        private bool _customPressureUnitEnabled;
        private bool _customTemperatureUnitEnabled;
        private bool _customLengthUnitEnabled;
        private bool _customConductivityUnitEnabled;
        private bool _customFlowUnitEnabled;
        private bool _customVoltageUnitEnabled;
        private bool _customForceUnitEnabled;
        private bool _customVolumeUnitEnabled;
        private bool _customAreaUnitEnabled;

        private string _selectedIanaTimeZone;
        private string _recordsLocation;

        /// <summary>
        /// Raised by OnPropertyChanged. WPF bindings subscribe to it through
        /// INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly IViewNavigationService _navigationService;
        private readonly INotificationService _notificationService;
        private readonly IChannelNameService _channelNameService;
        /// <summary>
        /// Plain-to-observable converter, used by LoadDefaultValues for every channel map.
        /// </summary>
        private readonly IMapping<Dictionary<ChannelType, string>, ObservableDictionary<ChannelType, string>> _channelTypeKeyMapper;
        /// <summary>
        /// Observable-to-plain converter, used by Save before handing maps to the service.
        /// </summary>
        private readonly IMapping<ObservableDictionary<ChannelType, string>, Dictionary<ChannelType, string>> _channelTypeKeyReturnMapper;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is given. Setters
        /// therefore call OnPropertyChanged() for themselves and pass nameof(...) for dependents.
        /// With no subscribers, the ?. skips the call.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
