/*
 * Lists the measurement data records found in a folder and lets the user filter, edit, compensate,
 * import, delete and pass them on to other views. ReadDataRecords clears DataRecords and has the
 * file service refill that same collection under a fresh cancellation token, and
 * FilteredDataRecords is the WPF default view over it, sorted and filtered by GetFilters.
 * Attribute and calculated-channel edits work on copies: a cloned attribute snapshot, or a list of
 * deep-cloned calculations. SaveRecordAttributes writes them back through the mapper and file
 * service, and CancelRecordAttributes restores them. Dialogs are shown through DialogHost, and
 * their closing handlers read the dialog's view model. A channel dialog closed with "importBaro"
 * sets _loadingBaro, so the opener runs the compensation dialog and then reopens the channel
 * dialog. Records handed to other views go into the shared SelectedDataRecords.Instance as clones
 * before navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using Datasuite.Annotations;
using Datasuite.Interfaces;
using Datasuite.Models;
using Datasuite.Models.DataRecord;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Services.NotificationService;
using Datasuite.Views.Dialogs;
using Datasuite.Views.Navigation;
using Exceptionless;
using Force.DeepCloner;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Jot;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.WaterCalculation.Calculations;
using MitaTix.Shared.WaterCalculation.Compensation;
using MaterialDesignThemes.Wpf;
using NLog;
using Datasuite.ViewModels.Dialogs;
using MitaTix.Shared.Entities.Calculations;
using System.Windows.Forms;
using Datasuite.Mapping;

namespace Datasuite.ViewModels
{
    /// <summary>
    /// Binding source for the record-choosing screen; apart from the shared
    /// SelectedDataRecords.Instance and the persisted table organizer, all state it uses lives in
    /// its own fields.
    /// </summary>
    public class ChooseDataRecordViewModel: IViewModel, INotifyPropertyChanged, IMeasurementFilter
    {
        #region Private members

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IMeasurementFileService _fileService;
        private readonly IViewNavigationService _navigationService;
        /// <summary>
        /// Converts a DataRecord to the file format before every file-service update and before the
        /// compensation dialog is opened.
        /// </summary>
        private readonly IMapping<DataRecord, MeasurementFileFormat> _mapper;
        private readonly IImportService _importService;

        private readonly INotificationService _notificationService;
        private readonly IPressureCompensationService _compensationService;
        private readonly StateTracker _stateTracker;
        /// <summary>
        /// Filled in place by the file service; keeping the same instance keeps
        /// FilteredDataRecords, which is built over this instance, in effect.
        /// </summary>
        private ObservableCollection<DataRecord> _dataRecords;
        private MeasurementTableOrganizer _measurementTableOrganizer;
        /// <summary>
        /// Replaced on every reload; the previous source is cancelled and disposed first.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ObservableCollection<DirectAction> _directActions;
        private DataRecord _selectedRecord;
        private IList<DataRecord> _selectedRecords;
        /// <summary>
        /// Snapshot of the custom attributes taken when detail editing starts;
        /// CancelRecordAttributes puts it back.
        /// </summary>
        private DataRecordCustomAttributes _selectedRecordAttributesBeforeEdit;
        /// <summary>
        /// Working list of deep-cloned calculations while channels are edited; only
        /// SaveRecordAttributes copies it into the record header.
        /// </summary>
        private ObservableCollection<MeasurementFileFormatChannelCalculation> _channelCalculationEditing;
        private ICollectionView _filteredDataRecords;
        private string _recordFilterText;
        private DateTime? _recordedAfter;
        private DateTime? _recordedBefore;
        /// <summary>
        /// May hold a negative value; the public getter reports it as 0.
        /// </summary>
        private int _selectedChannelIndex;
        /// <summary>
        /// Original calculation the channel dialog was opened for, or null when adding; the closing
        /// handler uses it to decide between replacing and appending.
        /// </summary>
        private MeasurementFileFormatChannelCalculation _calculationInEdit;
        /// <summary>
        /// Set only by ChannelCalculationDialogClosed when the dialog asks for a barometric import;
        /// the loops after the channel dialogs repeat while it stays true.
        /// </summary>
        private bool _loadingBaro;
        private bool _editingDetails;
        private bool _editingChannels;
        private string _folderPath;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: DataRecords must be assigned before the sort is added, and
        /// CancellationTokenSource and FolderPath must exist before ReadDataRecords runs.
        /// </summary>
        public ChooseDataRecordViewModel(IMeasurementFileService fileService, IViewNavigationService navigationService,
            INotificationService notificationService, IChannelNameService channelNameService,
            IMapping<DataRecord, MeasurementFileFormat> mapper, IImportService importService, IPressureCompensationService compensationService)
        {
            _fileService = fileService;
            _navigationService = navigationService;
            this._mapper = mapper;
            this._importService = importService;
            this._compensationService = compensationService;
            _notificationService = notificationService;
            _loadingBaro = false;
            ChannelNameService = channelNameService;
            MeasurementTableOrganizer = new MeasurementTableOrganizer();
            DataRecords = new ObservableCollection<DataRecord>();
            // FilteredDataRecords exists at this point only because the DataRecords setter above
            // called ApplyFilters; the newest StartDate is listed first.
            FilteredDataRecords.SortDescriptions.Add(new SortDescription("StartDate", ListSortDirection.Descending));
            SelectedRecords = new List<DataRecord>();
            CancellationTokenSource = new CancellationTokenSource();
            FolderPath = Settings.Default.SaveRecordPath;
            EditingDetails = false;
            EditingChannels = false;

            // Cancels the source created just above, replaces it, and loads the folder from the
            // settings path.
            ReadDataRecords();
            InitializeDirectActions();
            // Any change to the shared selection ends both edit modes and refreshes the
            // selection-dependent bindings.
            SelectedDataRecords.Instance.PropertyChanged += UpdateDataRecords;
            // Both message types lead to a full reload of the folder; their payloads are not used.
            Messenger.Default.Register<DataRecord>(this, Globals.MessengerNewDataRecord, ReadRecordFromFile);
            Messenger.Default.Register<int>(this, Globals.MessengerDataRecordsChanged, ReadRecordFromFile);

            // Jot persists the listed organizer properties whenever the organizer raises
            // PropertyChanged, and Apply loads any stored values back into it.
            _stateTracker = new StateTracker();
            _stateTracker.Configure(MeasurementTableOrganizer)
                .IdentifyAs(Globals.StateTrackerMeasurementTable, NamingScheme.TypeNameAndKey)
                .AddProperties<MeasurementTableOrganizer>(x => x.RecordName, x => x.RecordId, 
                    x=>x.MeasurementsPerChannel, x=>x.FirstMeasurement, x=>x.LastMeasurement, 
                    x=>x.DeviceName, x=>x.DeviceType, x=> x.SerialNumber, x=>x.UniqueSerialNumber, 
                    x=>x.RecordCreation, x=>x.Origin)
                .RegisterPersistTrigger("PropertyChanged")
                .Apply();
        }

        #endregion
        #region Event Handler

        /// <summary>
        /// Clears the edit flags directly, so neither save nor cancel logic runs and no attribute
        /// snapshot is restored here.
        /// </summary>
        private void UpdateDataRecords(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            EditingDetails = false;
            EditingChannels = false;
            OnPropertyChanged(nameof(DataRecords));
            OnPropertyChanged(nameof(SelectedRecordIds));
            OnPropertyChanged(nameof(IsCurrentRecordSelected));
        }

        #endregion

        public IChannelNameService ChannelNameService { get; }
        public string Title => Resources.Title_ChooseDataRecord;
        /// <summary>
        /// Clamps a negative index such as -1 to 0, so SelectedChannelIndexString reads
        /// "Values[0]"; the setter compares against the raw field.
        /// </summary>
        public int SelectedChannelIndex
        {
            get => _selectedChannelIndex < 0 ? 0 : _selectedChannelIndex;
            set
            {
                if (_selectedChannelIndex == value) return;
                _selectedChannelIndex = value;
                OnPropertyChanged(nameof(SelectedChannelIndexString));
                OnPropertyChanged(nameof(SelectedChannelIndex));
            }
        }

        /// <summary>
        /// Each change re-runs the filter over the whole view.
        /// </summary>
        public DateTime? RecordedAfter
        {
            get => _recordedAfter;
            set
            {
                if (Nullable.Equals(_recordedAfter, value)) return;
                _recordedAfter = value;
                OnPropertyChanged(nameof(RecordedAfter));
                FilteredDataRecords.Refresh();
            }
        }

        public DateTime? RecordedBefore
        {
            get => _recordedBefore;
            set
            {
                if (Nullable.Equals(_recordedBefore, value)) return;
                _recordedBefore = value;
                OnPropertyChanged(nameof(RecordedBefore));
                FilteredDataRecords.Refresh();
            }
        }

        /// <summary>
        /// Binding path built from the index, e.g. index 2 gives "Values[2]".
        /// </summary>
        public string SelectedChannelIndexString => $"Values[{SelectedChannelIndex}]";

        public ViewModelType ViewModelType => ViewModelType.GraphBased;

        /// <summary>
        /// Each command getter returns a new RelayCommand on every read, so raising PropertyChanged
        /// for a command name makes bindings fetch a fresh instance; the setters below rely on
        /// this.
        /// </summary>
        public ICommand ChooseAndNavigateCommand => new RelayCommand<string>(ChooseAndNavigate);
        public ICommand VisualizeCurrentRecordCommand => new RelayCommand(VisualizeCurrentRecord);
        public ICommand VisualizeSelectedRecordsCommand => new RelayCommand<IList<object>>(VisualizeSelectedRecords);
        public ICommand DeleteSelectedRecordsCommand => new RelayCommand<IList<object>>(DeleteRecords);
        public ICommand EditRecordAttributesCommand => new RelayCommand(EditRecordAttributes);
        public ICommand EditCalculatedChannelsCommand => new RelayCommand(EditCalculatedChannels);
        public ICommand SaveRecordAttributesCommand => new RelayCommand(SaveRecordAttributes);
        public ICommand CancelRecordAttributesCommand => new RelayCommand(CancelRecordAttributes);
        public ICommand ReloadDataRecords => new RelayCommand(ReadDataRecords);
        public ICommand OpenColumnSettingsCommand => new RelayCommand(OpenColumnSettings);
        public ICommand ImportDataRecordCommand => new RelayCommand(ImportDataRecord);
        public ICommand DeleteSelectedRecordCommand => new RelayCommand(DeleteSelectedRecord);
        public ICommand EditCalcChannelCommand => new RelayCommand<MeasurementFileFormatChannelCalculation>(EditCalcChannel);
        public ICommand DeleteCalcChannelCommand => new RelayCommand<MeasurementFileFormatChannelCalculation>(DeleteCalcChannel);
        public ICommand AddNewCalculationCommand => new RelayCommand(AddNewCalculation);
        public ICommand RestoreDeviceCalculationCommand => new RelayCommand(RestoreDeviceCalculation);
        public ICommand CompensateCommand => new RelayCommand(Compensate);
        public ICommand SelectTimeDurationCommand => new RelayCommand<double>(SelectTimeDuration);
        /// <summary>
        /// True while either detail or channel editing is open.
        /// </summary>
        public bool IsEditing => EditingDetails || EditingChannels;

        public bool EditingDetails
        {
            get => _editingDetails;
            set
            {
                if (_editingDetails == value) return;
                _editingDetails = value;
                OnPropertyChanged(nameof(SaveRecordAttributesCommand));
                OnPropertyChanged(nameof(CancelRecordAttributesCommand));
                OnPropertyChanged(nameof(IsEditing));
                OnPropertyChanged(nameof(EditingDetails));
            }
        }
        public bool EditingChannels
        {
            get => _editingChannels;
            set
            {
                if (_editingChannels == value) return;
                _editingChannels = value;
                OnPropertyChanged(nameof(EditCalculatedChannelsCommand));
                OnPropertyChanged(nameof(SaveRecordAttributesCommand));
                OnPropertyChanged(nameof(CancelRecordAttributesCommand));
                OnPropertyChanged(nameof(IsEditing));
                OnPropertyChanged(nameof(EditingChannels));
            }
        }
        /// <summary>
        /// True only when the header holds device-stored settings with at least one of the water
        /// level, overflow or tank calculations set.
        /// </summary>
        public bool HasDeviceCalculation => SelectedRecord?.Header?.WaterCalculationStoredInDeviceSettings != null
            && (SelectedRecord.Header.WaterCalculationStoredInDeviceSettings.WaterLevelCalculation != null 
                || SelectedRecord.Header.WaterCalculationStoredInDeviceSettings.OverflowCalculation != null
                || SelectedRecord.Header.WaterCalculationStoredInDeviceSettings.TankCalculation != null);
        public MeasurementTableOrganizer MeasurementTableOrganizer
        {
            get => _measurementTableOrganizer; 
            set
            {
                if (Equals(_measurementTableOrganizer, value)) return;
                _measurementTableOrganizer = value;
                OnPropertyChanged(nameof(MeasurementTableOrganizer));
            }
        }

        public CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set
            {
                if (Equals(_cancellationTokenSource, value)) return;
                _cancellationTokenSource = value;
                // Notifying the reload command here makes bindings pick up a new command after
                // each token swap.
                OnPropertyChanged(nameof(ReloadDataRecords));
                OnPropertyChanged(nameof(CancellationTokenSource));
            }
        }
        public ObservableCollection<DirectAction> DirectActions
        {
            get => _directActions;
            set
            {
                if (Equals(_directActions, value)) return;
                _directActions = value;
                OnPropertyChanged(nameof(DirectActions));
            }
        }
        /// <summary>
        /// Assigning a different collection rebuilds the filtered view through ApplyFilters;
        /// assigning the same instance does nothing.
        /// </summary>
        public ObservableCollection<DataRecord> DataRecords
        {
            get => _dataRecords;
            set
            {
                if (Equals(_dataRecords, value)) return;
                _dataRecords = value;
                OnPropertyChanged(nameof(ReloadDataRecords));
                OnPropertyChanged(nameof(DataRecords));
                ApplyFilters(value);
            }
        }

        /// <summary>
        /// Recomputed on every read from the shared selection, so callers must raise its change
        /// themselves after the selection changes.
        /// </summary>
        public IEnumerable<string> SelectedRecordIds => SelectedDataRecords.Instance.Records.Select(rec=>rec.Header.RecordId);

        /// <summary>
        /// Many command and state bindings depend on the current record, so all of them are
        /// re-raised on every change.
        /// </summary>
        public DataRecord SelectedRecord
        {
            get => _selectedRecord;
            set
            {
                if (Equals(_selectedRecord, value)) return;
                _selectedRecord = value;
                OnPropertyChanged(nameof(ChooseAndNavigateCommand));
                OnPropertyChanged(nameof(VisualizeCurrentRecordCommand));
                OnPropertyChanged(nameof(EditRecordAttributesCommand));
                OnPropertyChanged(nameof(EditCalculatedChannelsCommand));
                OnPropertyChanged(nameof(SaveRecordAttributesCommand));
                OnPropertyChanged(nameof(CancelRecordAttributesCommand));
                OnPropertyChanged(nameof(DeleteSelectedRecordCommand));
                OnPropertyChanged(nameof(RestoreDeviceCalculationCommand));
                OnPropertyChanged(nameof(HasDeviceCalculation));
                OnPropertyChanged(nameof(IsCurrentRecordSelected));
                OnPropertyChanged(nameof(HasSelected));
                OnPropertyChanged(nameof(SelectedRecord));
            }
        }

        public IList<DataRecord> SelectedRecords
        {
            get => _selectedRecords;
            set
            {
                if (Equals(_selectedRecords, value)) return;
                _selectedRecords = value;
                OnPropertyChanged(nameof(SelectedRecords));
            }
        }

        /// <summary>
        /// Compares by RecordId because the shared selection holds clones, which would not be equal
        /// by reference to list entries.
        /// </summary>
        public bool IsCurrentRecordSelected => SelectedRecord?.Header != null && SelectedRecordIds.Contains(SelectedRecord.Header.RecordId);

        public DataRecordCustomAttributes SelectedRecordAttributesBeforeEdit
        {
            get => _selectedRecordAttributesBeforeEdit;
            set
            {
                if (Equals(_selectedRecordAttributesBeforeEdit, value)) return;
                _selectedRecordAttributesBeforeEdit = value;
                OnPropertyChanged(nameof(CancelRecordAttributesCommand));
                OnPropertyChanged(nameof(SelectedRecordAttributesBeforeEdit));
            }
        }
        public ObservableCollection<MeasurementFileFormatChannelCalculation> ChannelCalculationEditing
        {
            get => _channelCalculationEditing;
            set
            {
                if (Equals(_channelCalculationEditing, value)) return;
                _channelCalculationEditing = value;
                OnPropertyChanged(nameof(SaveRecordAttributesCommand));
                OnPropertyChanged(nameof(DeleteCalcChannelCommand));
                OnPropertyChanged(nameof(RestoreDeviceCalculationCommand));
                OnPropertyChanged(nameof(ChannelCalculationEditing));
            }
        }

        public ICollectionView FilteredDataRecords
        {
            get => _filteredDataRecords;
            set
            {
                if (Equals(_filteredDataRecords, value)) return;
                _filteredDataRecords = value;
                OnPropertyChanged(nameof(FilteredDataRecords));
            }
        }

        private MeasurementFileFormatChannelCalculation CalculationInEdit
        {
            get => _calculationInEdit;
            set
            {
                if (Equals(_calculationInEdit, value)) return;
                _calculationInEdit = value;
                OnPropertyChanged(nameof(CalculationInEdit));
            }
        }

        /// <summary>
        /// The dialog edits the same organizer instance that the state tracker persists, so column
        /// choices are stored as they change.
        /// </summary>
        private async void OpenColumnSettings()
        {
            var view = new RecordTableColumnsDialog()
            {
                DataContext = new RecordTableColumnsDialogViewModel(MeasurementTableOrganizer)
            };
            await DialogHost.Show(view, Globals.RootDialog);
        }

        /// <summary>
        /// Deep clones each calculation so dialog edits do not touch the record before saving; the
        /// working list is rebuilt on every call, including the call that toggles channel editing
        /// off.
        /// </summary>
        private void EditCalculatedChannels()
        {
            ChannelCalculationEditing = SelectedRecord.Header.ChannelCalculations == null ? 
                new ObservableCollection<MeasurementFileFormatChannelCalculation>() : new ObservableCollection<MeasurementFileFormatChannelCalculation>(SelectedRecord.Header.ChannelCalculations.Select(x => x.DeepClone()));
            EditingChannels = !EditingChannels;
        }

        /// <summary>
        /// A null CalculationInEdit makes the closing handler append the new calculation.
        /// </summary>
        private async void AddNewCalculation()
        {
            CalculationInEdit = null;
            var dialog = new ChannelCalculationDialog()
            {
                DataContext = new ChannelCalculationViewModel(ChannelNameService,
                         SelectedRecord.Header)
            };
            await DialogHost.Show(dialog, Globals.RootDialog, ChannelCalculationDialogClosed);
            // Each pass runs compensation and reopens the dialog; the reopened dialog's close
            // resets the flag and sets it again only if the import is chosen once more.
            while (_loadingBaro)
            {
                await ImportBaroToWaterConfig(dialog);
            }
        }

        /// <summary>
        /// Appends a calculation generated from the device-stored settings to the working list; it
        /// needs ChannelCalculationEditing to exist, which EditCalculatedChannels creates.
        /// </summary>
        private void RestoreDeviceCalculation()
        {
            if (HasDeviceCalculation)
            {
                var value = SelectedRecord.Header.WaterCalculationStoredInDeviceSettings;
                var calculation = CalculationsHelper.GenerateCalculation(value);
                ChannelCalculationEditing.Add(calculation);
            }
        }

        private async void Compensate()
        {
            await CompensateTask();
        }

        /// <summary>
        /// The returned task finishes when the dialog closes; the mapped current record and all
        /// loaded records are handed to the dialog's view model.
        /// </summary>
        private Task CompensateTask()
        {
            var dialog = new CompensationDialog()
            {
                DataContext = new CompensationViewModel(_mapper.Map(SelectedRecord),
                    _dataRecords, _mapper, _compensationService, ChannelNameService)
            };
            return DialogHost.Show(dialog, Globals.RootDialog, CompensationClosed);
        }

        /// <summary>
        /// Does nothing when the dialog returns false; otherwise it builds the compensated
        /// measurement from the dialog's chosen measurements, channels and options, writes it, and
        /// shows it in the list.
        /// </summary>
        private void CompensationClosed(object sender, DialogClosingEventArgs eventargs)
        {
            if (!(bool)eventargs.Parameter) return;

            var viewModel = (CompensationViewModel)((CompensationDialog)eventargs.Session.Content).DataContext;
            try
            {
                var newMeasurement = _compensationService.CompensateMeasurement(viewModel.HydrostaticMeasurement,
                    viewModel.BarometricMeasurement, (ChannelType)viewModel.SelectedChannelHydrostatic,
                    (ChannelType)viewModel.SelectedChannelBarometric, viewModel.ImportBaro, viewModel.CompensateWithBaro);

                _fileService.WriteToFile(newMeasurement);
                SelectRecord(newMeasurement.Header.RecordId);
            }
            catch (Exception e)
            {
                _notificationService.ShowError(Resources.Notification_ErrorWhileWritingMeasurementToFile);
                Logger.Error(e, "Compensated record could not be made or saved");
            }
        }

        /// <summary>
        /// Requires SelectedRecord to be in DataRecords: the record read back by id takes its
        /// position in the list and becomes the selection.
        /// </summary>
        private void SelectRecord(string id)
        {
            var recreatedRecord = _fileService.ReadRecord(id);
            var index = DataRecords.IndexOf(SelectedRecord);
            DataRecords[index] = recreatedRecord;
            SelectedRecord = recreatedRecord;
            OnPropertyChanged(nameof(DataRecords));
            OnPropertyChanged(nameof(SelectedRecord));
        }

        /// <summary>
        /// The dialog works on a deep clone while CalculationInEdit keeps the original reference,
        /// so the closing handler can find and replace the listed entry.
        /// </summary>
        private async void EditCalcChannel(MeasurementFileFormatChannelCalculation calculation)
        {
            CalculationInEdit = calculation;
            var dialog = new ChannelCalculationDialog()
            {
                DataContext = new ChannelCalculationViewModel(ChannelNameService,
                       SelectedRecord.Header, calculation.DeepClone())
            };
            await DialogHost.Show(dialog, Globals.RootDialog, ChannelCalculationDialogClosed);
            while (_loadingBaro)
            {
                await ImportBaroToWaterConfig(dialog);
            }
        }

        /// <summary>
        /// The compensation step may have replaced SelectedRecord through SelectRecord, so the new
        /// header is pushed into the same dialog instance before it is shown again with its entered
        /// values.
        /// </summary>
        private async Task ImportBaroToWaterConfig(ChannelCalculationDialog dialog)
        {
            await CompensateTask();

            var dialogViewModel = (ChannelCalculationViewModel)dialog.DataContext;
            dialogViewModel.UpdateHeader(SelectedRecord.Header);
            await DialogHost.Show(dialog, Globals.RootDialog, ChannelCalculationDialogClosed);
        }

        /// <summary>
        /// Resets the import flag before anything else, so a close without the import request ends
        /// the loops in the callers.
        /// </summary>
        private void ChannelCalculationDialogClosed(object sender,
            DialogClosingEventArgs eventargs)
        {
            _loadingBaro = false;
            // A false result discards the dialog; a true, null or other non-string result stores
            // the calculation below.
            if (eventargs?.Parameter is bool result && !result) return;
            var dialogViewModel = (ChannelCalculationViewModel)((ChannelCalculationDialog)eventargs.Session.Content).DataContext;

            // The import request stores nothing; the caller's loop handles the compensation and
            // reopening.
            if (eventargs.Parameter is string value && value == "importBaro")
            {
                _loadingBaro = true;
                return;
            }

            var channelCalculation = dialogViewModel.GetCurrentCalculation();

            // Replaces the entry only when editing one that is in the edit list, saved or added in
            // this session; otherwise, including every add, the result is appended.
            if (CalculationInEdit != null && ChannelCalculationEditing.Contains(CalculationInEdit))
            {
                var index = ChannelCalculationEditing.IndexOf(CalculationInEdit);
                ChannelCalculationEditing[index] = channelCalculation;
            }
            else
            {
                ChannelCalculationEditing.Add(channelCalculation);
            }
        }

        /// <summary>
        /// Removes the entry from the working list only; the record changes when
        /// SaveRecordAttributes runs.
        /// </summary>
        private void DeleteCalcChannel(MeasurementFileFormatChannelCalculation calculation)
        {
            ChannelCalculationEditing.Remove(calculation);
        }

        /// <summary>
        /// Lets the user pick several files; CheckFileExists is off, so typed names that do not
        /// exist are passed on to the import service as well.
        /// </summary>
        private void ImportDataRecord()
        {
            var dialogResult = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = Globals.GarvizaFilesFilter,
                CheckFileExists = false
            };

            if (dialogResult.ShowDialog() == DialogResult.OK)
            {
                _importService.ImportDX5FilesWithDialog(dialogResult.FileNames);
            }
        }
        
        /// <summary>
        /// Replaces the shared selection with clones of the given items before navigating; every
        /// item must be a DataRecord, since a null from the cast would fail in Clone.
        /// </summary>
        private void VisualizeSelectedRecords(IList<object> records)
        {
            SelectedDataRecords.Instance.DeselectAll();
            foreach (var item in records)
            {
                AddToSelectionBar(item as DataRecord);
            }

            _navigationService.NavigateTo(ViewTypes.Visualize);
        }

        private void VisualizeCurrentRecord()
        {
            ChooseAndNavigate(ViewTypes.Visualize);
        }

        /// <summary>
        /// Files are removed only if the confirmation dialog closes with true; see
        /// DeleteRecordsDialogClosed.
        /// </summary>
        private async void DeleteRecords(IList<object> records)
        {
            var view = new DeleteRecordsDialog()
            {
                DataContext = new DeleteRecordsViewModel(records.Cast<DataRecord>())
            };
            await DialogHost.Show(view, Globals.RootDialog, DeleteRecordsDialogClosed);
        }

        private void DeleteSelectedRecord()
        {
            DeleteRecords(new List<object>() { SelectedRecord });
        }

        /// <summary>
        /// Deletes the records held by the dialog's view model, not the list passed to
        /// DeleteRecords.
        /// </summary>
        private void DeleteRecordsDialogClosed(object sender, DialogClosingEventArgs eventargs)
        {
            if(!(bool)eventargs.Parameter) return;
            var records = ((DeleteRecordsViewModel)((DeleteRecordsDialog)eventargs.Session.Content).DataContext).Records;
            DeleteRecordFiles(records);
        }

        /// <summary>
        /// Removes each file by RecordId and then reloads the folder once for the whole batch.
        /// </summary>
        private void DeleteRecordFiles(IEnumerable<DataRecord> records)
        {
            foreach (var record in records)
            {
                _fileService.RemoveFile(record.Header.RecordId);
            }
            ReadDataRecords();
        }

        /// <summary>
        /// Single-id variant of the batch delete; it also reloads the whole folder.
        /// </summary>
        private void DeleteRecordFile(string id)
        {
            _fileService.RemoveFile(id);
            ReadDataRecords();
        }

        /// <summary>
        /// The equality check ignores case, so a change in case alone is neither stored nor
        /// refreshed; the filter itself also ignores case, so the result is the same.
        /// </summary>
        public string RecordFilterText
        {
            get => _recordFilterText;
            set
            {
                if (string.Equals(_recordFilterText, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _recordFilterText = value;
                OnPropertyChanged(nameof(RecordFilterText));
                FilteredDataRecords.Refresh();
            }
        }

        /// <summary>
        /// The default view is shared by every binding to the same collection, so they all see this
        /// filter and the sort added in the constructor.
        /// </summary>
        public void ApplyFilters(object value)
        {
            FilteredDataRecords = CollectionViewSource.GetDefaultView(value);
            FilteredDataRecords.Filter = GetFilters;
        }

        /// <summary>
        /// An item is shown only when the text filter and both date filters all pass.
        /// </summary>
        public bool GetFilters(object item)
        {
            return DataRecordFilter(item) && DataRecordRecordedBeforeFilter(item) && DataRecordRecordedAfterFilter(item);
        }

        /// <summary>
        /// Creates empty attributes when none exist so there is always an object to clone; the form
        /// edits the record's own attributes, and the clone is kept for cancel.
        /// </summary>
        private void EditRecordAttributes()
        {
            if (SelectedRecord.Header.CustomAttributes == null)
            {
                SelectedRecord.Header.CustomAttributes = new DataRecordCustomAttributes();
            }

            SelectedRecordAttributesBeforeEdit = (DataRecordCustomAttributes) SelectedRecord.Header.CustomAttributes
                .Clone();
            EditingDetails = true;
        }

        /// <summary>
        /// Both edit modes can be saved in one call. The working channel list is copied into the
        /// header first because the mapper reads SelectedRecord. Each flag is cleared even when its
        /// write fails, which leaves the changes in memory only.
        /// </summary>
        private void SaveRecordAttributes()
        {
            if (EditingChannels)
            {
                SelectedRecord.Header.ChannelCalculations = ChannelCalculationEditing.ToList();
                try
                {
                    _fileService.UpdateChannelCalculations(_mapper.Map(SelectedRecord));
                    _notificationService.ShowSuccess(Resources.Message_ChangesSaved);
                }
                catch (Exception e)
                {
                    _notificationService.ShowError(Resources.Notification_ErrorWhileWritingMeasurementToFile);
                    Logger.Error(e, "Record changes could not be saved");
                }

                EditingChannels = false;
                OnPropertyChanged(nameof(SelectedRecord));
            }

            if (EditingDetails)
            {
                try {
                    _fileService.UpdateCustomAttributes(_mapper.Map(SelectedRecord));
                    _notificationService.ShowSuccess(Resources.Message_ChangesSaved);
                }
                catch (Exception e)
                {
                    _notificationService.ShowError(Resources.Notification_ErrorWhileWritingMeasurementToFile);
                    Logger.Error(e, "Record changes could not be saved");
                }

                EditingDetails = false;
                OnPropertyChanged(nameof(SelectedRecord));
            }
        }

        /// <summary>
        /// Detail cancel puts the snapshot object itself back as the record's attributes. Channel
        /// cancel only leaves the mode, since the header was never changed by the working list.
        /// </summary>
        private void CancelRecordAttributes()
        {
            if (EditingDetails)
            {
                EditingDetails = false;
                SelectedRecord.Header.CustomAttributes = SelectedRecordAttributesBeforeEdit;
                SelectedRecordAttributesBeforeEdit = null;
            }

            if (EditingChannels)
            {
                EditingChannels = false;
            }
        }

        #region Filter methods

        /// <summary>
        /// Empty text passes everything. Otherwise an item passes when any of six header fields
        /// contains the text, ignoring case; e.g. "ab" matches a RecordId of "XAB12". A null field
        /// gives a null comparison, which counts as false, and items that are not a DataRecord
        /// never pass.
        /// </summary>
        private bool DataRecordFilter(object item)
        {
            if (string.IsNullOrEmpty(RecordFilterText))
            {
                return true;
            }

            return (item is DataRecord record && record.Header?.CustomAttributes?.RecordName?.IndexOf(RecordFilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                || (item is DataRecord recordRecord && recordRecord.Header?.RecordId?.IndexOf(RecordFilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                || (item is DataRecord recordDeviceName && recordDeviceName.Header?.DeviceName?.IndexOf(RecordFilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                || (item is DataRecord recordDeviceType && recordDeviceType.Header?.DeviceType?.IndexOf(RecordFilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                || (item is DataRecord recordSerialNumber && recordSerialNumber.Header?.SerialNumber?.IndexOf(RecordFilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                || (item is DataRecord recordUniqueSerialNumber && recordUniqueSerialNumber.Header?.UniqueSerialNumber?.IndexOf(RecordFilterText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Compares EndDate strictly: a record ending exactly at the bound is excluded, and a
        /// record without an EndDate is excluded whenever a bound is set.
        /// </summary>
        private bool DataRecordRecordedAfterFilter(object item)
        {
            if (!RecordedAfter.HasValue) return true;
            var endDate = (item as DataRecord)?.EndDate;
            var localAfter = RecordedAfter;
            return endDate.HasValue && localAfter.HasValue  ? endDate.GetValueOrDefault() > localAfter.GetValueOrDefault() : false;
        }

        /// <summary>
        /// Same rule as the lower bound, mirrored: EndDate must be strictly earlier, and a missing
        /// EndDate fails.
        /// </summary>
        private bool DataRecordRecordedBeforeFilter(object item)
        {
            if (!RecordedBefore.HasValue) return true;
            var endDate = (item as DataRecord)?.EndDate;
            var localBefore = RecordedBefore;
            return endDate.HasValue && localBefore.HasValue ? endDate.GetValueOrDefault() < localBefore.GetValueOrDefault() : false;
        }

        #endregion

        #region Filepath methods

        /// <summary>
        /// Changing the path does not reload; the next ReadDataRecords uses it.
        /// </summary>
        public string FolderPath
        {
            get => _folderPath;
            set
            {
                if (string.Equals(_folderPath, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _folderPath = value;
                OnPropertyChanged(nameof(ReloadDataRecords));
                OnPropertyChanged(nameof(FolderPath));
            }
        }

        public bool HasSelected => SelectedRecord != null;

        #endregion

        /// <summary>Keeps the records recorded in the last given number of days.</summary>
        private void SelectTimeDuration(double days)
        {
            // Each assignment refreshes the view; e.g. 7 keeps records whose EndDate is later than
            // seven days before now, and fractional days are accepted.
            RecordedBefore = null;
            RecordedAfter = DateTime.Now.AddDays(-days);
        }

        #region IViewModel

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Does nothing without a current record or while navigation is blocked; otherwise the
        /// shared selection becomes just a clone of the current record before navigating to the
        /// named view.
        /// </summary>
        private void ChooseAndNavigate(string view)
        {
            if (SelectedRecord != null && _navigationService.CanNavigate)
            {
                SelectedDataRecords.Instance.DeselectAll();
                AddToSelectionBar(SelectedRecord);
                _navigationService.NavigateTo(view);
            }
        }

        /// <summary>
        /// Toggles by RecordId; adding uses Single, which throws unless exactly one loaded record
        /// has that id.
        /// </summary>
        private void ToggleSelection(string recordName)
        {
            var recordWithSameName = SelectedDataRecords.Instance.Records.FirstOrDefault(rec => rec.Header.RecordId == recordName);
            if (recordWithSameName == null)
            {
                var record = DataRecords.Single(rec => rec.Header.RecordId == recordName);
                AddToSelectionBar(record);
            }
            else
            {
                SelectedDataRecords.Instance.RemoveItem(recordName);
            }

            OnPropertyChanged(nameof(SelectedRecordIds));
        }

        /// <summary>
        /// Stores a clone so later changes to the list entry do not alter the shared selection.
        /// </summary>
        private void AddToSelectionBar(DataRecord record)
        {
            SelectedDataRecords.Instance.AddItem((DataRecord) record.Clone());
        }

        private void ReadRecordFromFile(DataRecord record)
        {
            ReadDataRecords();
        }

        private void ReadRecordFromFile(int amount)
        {
            ReadDataRecords();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancels and disposes the old token source before making a new one, then refills the
        /// existing collection so the filtered view stays bound. Any failure is logged as a warning
        /// and leaves whatever was loaded before it.
        /// </summary>
        private void ReadDataRecords()
        {
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
            CancellationTokenSource = new CancellationTokenSource();
            try
            {
                DataRecords.Clear();
                _fileService.ReadRecordsInFolder(FolderPath, DataRecords, CancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Could not load local records");
            }
        }

        #endregion

        public void NavigatedTo()
        {
        }

        #region PropertyChanged

        /// <summary>
        /// Raised by OnPropertyChanged, which also names the command properties so bindings pick up
        /// fresh command instances.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Move to Visualize

        /// <summary>
        /// All four actions share ChooseAndNavigateCommand; each passes its own view name as the
        /// command parameter.
        /// </summary>
        private void InitializeDirectActions()
        {
            var directActions = new ObservableCollection<DirectAction>
            {
                new DirectAction(ChooseAndNavigateCommand, ViewTypes.Visualize, "Choose and Visualize"),
                new DirectAction(ChooseAndNavigateCommand, ViewTypes.Convert, "Choose and Convert")  ,
                new DirectAction(ChooseAndNavigateCommand, ViewTypes.Report, "Choose and Create Report") ,
                new DirectAction(ChooseAndNavigateCommand, ViewTypes.Export, "Choose and Export") 
            };

            DirectActions = directActions;
        }
        #endregion
    }
}
