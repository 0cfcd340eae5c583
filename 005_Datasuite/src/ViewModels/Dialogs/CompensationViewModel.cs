/*
 * Backs a dialog that previews the compensation of a hydrostatic pressure measurement against a
 * barometric record picked from a filterable list. The constructor keeps the hydrostatic file and
 * wraps all records in a DataRecordFilter whose view is sorted newest first. If the file has a
 * preferred pressure channel, the constructor selects it. A selected record is mapped to a
 * barometric file whenever it is read. Changing either channel calls Compensate, which asks the
 * compensation service for a preview only when both files exist and both channels appear in their
 * headers. A new result raises notifications for the warning properties that are derived from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Datasuite.Annotations;
using Datasuite.Interfaces;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.Models.DataRecord;
using Datasuite.Models.Visualize;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.Compensation;


namespace Datasuite.ViewModels.Dialogs
{
    public partial class CompensationViewModel : INotifyPropertyChanged, IMeasurementFilter
    {
        /// <summary>
        /// Holds the record list and the filter criteria. RecordFilterText, RecordedAfter and
        /// RecordedBefore forward to it, and FilteredRecords exposes its view. The parameterless
        /// constructor leaves it null.
        /// </summary>
        private DataRecordFilter _recordFilter;

        private readonly IMapping<DataRecord, MeasurementFileFormat> _mapper;
        private readonly IPressureCompensationService _compensationService;

        private int _selectedChannelHydrostatic;
        private int _selectedChannelBarometric;

        public ICommand ChangeRecordCommand
        {
            // A new command object wrapping ChangeRecord is created on every read of this
            // property.
            get { return new RelayCommand(ChangeRecord); }
        }

        public ICommand SelectTimeDurationCommand
        {
            get
            {
                // The command takes a double parameter from the binding and passes it to
                // SelectTimeDuration.
                return new RelayCommand<double>(SelectTimeDuration);
            }
        }

        public IChannelNameService ChannelNameService { get; }

        /// <summary>
        /// This constructor sets no mapper, compensation service, hydrostatic file or record
        /// filter. As a result, BarometricMeasurement and FilteredRecords read as null, and
        /// Compensate returns at its guard.
        /// </summary>
        public CompensationViewModel()
        {
            CompensatedValues = new CompensationResult();
            MeasurementTableOrganizer = new MeasurementTableOrganizer();
            ImportBaro = true;
            CompensateWithBaro = false;
        }

        public CompensationViewModel(MeasurementFileFormat measurement, IEnumerable<DataRecord> allMeasurements,
            IMapping<DataRecord, MeasurementFileFormat> mapper, IPressureCompensationService compensationService, IChannelNameService channelNameService)
        {
            _mapper = mapper;
            _compensationService = compensationService;
            ChannelNameService = channelNameService;

            HydrostaticMeasurement = measurement;
            // The incoming sequence is enumerated once with ToList, and the filter works on that
            // list.
            _recordFilter = new DataRecordFilter(allMeasurements.ToList());

            MeasurementTableOrganizer = new MeasurementTableOrganizer();

            ImportBaro = true;
            CompensateWithBaro = false;

            // The view is sorted by the property named "StartDate", so this string must match a
            // property on the records.
            FilteredRecords.SortDescriptions.Add(new SortDescription("StartDate", ListSortDirection.Descending));

            // GetPreferredPressureChannel returns -1 when no preferred channel exists. In that
            // case the hydrostatic channel stays 0. When a channel is found, the setter calls
            // Compensate, which returns early because no barometric record is selected yet.
            int pressureChannel = GetPreferredPressureChannel(HydrostaticMeasurement);
            if (pressureChannel > 0 && HydrostaticMeasurement.Header.MeasurementDefinitionsInBody.Contains(pressureChannel))
            {
                SelectedChannelHydrostatic = pressureChannel;
            }

            // Assigned after the channel setter has run, so the dialog starts with an empty
            // result.
            CompensatedValues = new CompensationResult();
        }

        private MeasurementTableOrganizer _measurementTableOrganizer;
        public MeasurementTableOrganizer MeasurementTableOrganizer
        {
            get { return _measurementTableOrganizer; }
            set
            {
                if (Equals(_measurementTableOrganizer, value)) return;
                _measurementTableOrganizer = value;
                OnPropertyChanged();
            }
        }

        private bool _importBaro;
        public bool ImportBaro
        {
            get { return _importBaro; }
            set
            {
                if (_importBaro == value) return;
                _importBaro = value;
                OnPropertyChanged();
            }
        }

        private bool _compensateWithBaro;

        public bool CompensateWithBaro
        {
            get { return _compensateWithBaro; }
            set
            {
                if (_compensateWithBaro == value) return;
                _compensateWithBaro = value;
                OnPropertyChanged();
            }
        }

        public MeasurementFileFormat HydrostaticMeasurement { get; }

        /// <summary>
        /// Maps SelectedRecord again on each read with no caching. Bindings and Compensate
        /// therefore each get a freshly mapped file. The value is null when no mapper was supplied.
        /// </summary>
        public MeasurementFileFormat BarometricMeasurement => _mapper?.Map(SelectedRecord);

        private DataRecord _selectedRecord;
        public DataRecord SelectedRecord
        {
            get { return _selectedRecord; }
            set
            {
                // Raises notifications for every property computed from the record. It does not
                // call Compensate; a preview is produced only once a barometric channel is set
                // afterwards.
                if (Equals(_selectedRecord, value)) return;
                _selectedRecord = value;
                OnPropertyChanged(nameof(BarometricMeasurement));
                OnPropertyChanged(nameof(BarometricPressureChannels));
                OnPropertyChanged(nameof(BarometricValues));
                OnPropertyChanged(nameof(IsRecordSelected));
                OnPropertyChanged(nameof(SelectedRecord));
            }
        }


        public bool IsRecordSelected => SelectedRecord != null;

        public ICollectionView FilteredRecords
        {
            get { return _recordFilter?.FilteredRecords; }
        }

        private CompensationResult _compensatedValues;
        public CompensationResult CompensatedValues
        {
            get { return _compensatedValues; }
            set
            {
                if (Equals(_compensatedValues, value)) return;
                _compensatedValues = value;
                // The warning properties are computed from the result, so they are announced
                // together with it.
                OnPropertyChanged(nameof(CompensateWithBaro));
                OnPropertyChanged(nameof(AmountOfWarnings));
                OnPropertyChanged(nameof(HasWarnings));
                OnPropertyChanged(nameof(WarningsList));
                OnPropertyChanged();
            }
        }

        private bool _isCompensationRunning;
        public bool IsCompensationRunning
        {
            get
            {
                return _isCompensationRunning;
            }
            set
              {
                if (_isCompensationRunning == value) return;
                _isCompensationRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps only channel ids whose unit type, as reported by ChannelInfo, is Pressure. The
        /// value is null when the file or its header is missing.
        /// </summary>
        public IEnumerable<int> HydrostaticPressureChannels => HydrostaticMeasurement?.Header?.MeasurementDefinitionsInBody.Where(x => ChannelInfo.GetUnitType(x) == UnitType.Pressure);
        public IEnumerable<int> BarometricPressureChannels => BarometricMeasurement?.Header?.MeasurementDefinitionsInBody.Where(x => ChannelInfo.GetUnitType(x) == UnitType.Pressure);

        /// <summary>
        /// Reads 0 when there is no result or no warning list.
        /// </summary>
        public int AmountOfWarnings => CompensatedValues?.Warnings?.Count ?? 0;
        public bool HasWarnings => CompensatedValues?.Warnings?.Any() ?? false;
        public List<CompensationWarning> WarningsList => CompensatedValues?.Warnings;

        public string RecordFilterText
        {
            get { return _recordFilter?.RecordFilterText; }
            set
            {
                // Ordinal comparison, so the filter and its notification change only when the text
                // differs character for character.
                if (String.Equals(RecordFilterText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _recordFilter.RecordFilterText = value;
                OnPropertyChanged();
            }
        }

        public DateTime? RecordedAfter
        {
            get { return _recordFilter?.RecordedAfter; }
            set
            {
                // Nullable comparison: two nulls count as equal, so clearing an already empty date
                // does nothing.
                if (RecordedAfter == value)
                {
                    return;
                }

                _recordFilter.RecordedAfter = value;
                OnPropertyChanged();
            }
        }

        public DateTime? RecordedBefore
        {
            get { return _recordFilter?.RecordedBefore; }
            set
            {
                if (RecordedBefore == value)
                {
                    return;
                }

                _recordFilter.RecordedBefore = value;
                OnPropertyChanged();
            }
        }

        public int SelectedChannelHydrostatic
        {
            get { return _selectedChannelHydrostatic; }
            set
            {
                if (_selectedChannelHydrostatic == value)
                {
                    return;
                }
                _selectedChannelHydrostatic = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HydrostaticValues));
                // Every accepted channel change immediately re-runs the preview.
                Compensate();
            }
        }

        public int SelectedChannelBarometric
        {
            get { return _selectedChannelBarometric; }
            set
            {
                if (_selectedChannelBarometric == value)
                {
                    return;
                }
                _selectedChannelBarometric = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BarometricValues));
                Compensate();
            }
        }

        public List<DataPoint> HydrostaticValues
        {
            get
            {
                if (HydrostaticMeasurement?.Header?.MeasurementDefinitionsInBody.Contains(SelectedChannelHydrostatic) == true)
                {
                    // The channel's position in the header is used as the column index into each
                    // body row. For example, with header [1, 2, 15] and channel 15 the index is 2,
                    // so each point takes Values[2] with that row's time.
                    var channelIndex = Array.IndexOf(HydrostaticMeasurement.Header.MeasurementDefinitionsInBody, SelectedChannelHydrostatic);
                    return HydrostaticMeasurement.Body.Select(x => new DataPoint(x.Time, x.Values[channelIndex])).ToList();
                }

                return new List<DataPoint>();
            }
        }

        public List<DataPoint> BarometricValues
        {
            get
            {
                if (BarometricMeasurement?.Header?.MeasurementDefinitionsInBody.Contains(SelectedChannelBarometric) == true)
                {
                    // Same column lookup as HydrostaticValues, applied to the freshly mapped
                    // barometric file.
                    var channelIndex = Array.IndexOf(BarometricMeasurement.Header.MeasurementDefinitionsInBody, SelectedChannelBarometric);
                    return BarometricMeasurement.Body.Select(x => new DataPoint(x.Time, x.Values[channelIndex])).ToList();
                }

                return new List<DataPoint>();
            }
        }

        private void Compensate()
        {
            // Skips the preview until both files exist and each selected channel id is listed in
            // its file's header. Channel 0 after ChangeRecord, or -1, fails this check unless a
            // header lists that id.
            if (HydrostaticMeasurement == null ||
                BarometricMeasurement == null ||
                HydrostaticMeasurement?.Header?.MeasurementDefinitionsInBody.Contains(SelectedChannelHydrostatic) != true ||
                BarometricMeasurement?.Header?.MeasurementDefinitionsInBody.Contains(SelectedChannelBarometric) != true)
            {
                return;
            }

            // The flag is raised before and cleared after the synchronous service call, and each
            // change sends its own notification.
            IsCompensationRunning = true;

            CompensatedValues = _compensationService.PreviewCompensation(HydrostaticMeasurement,
                BarometricMeasurement,
                (ChannelType) SelectedChannelHydrostatic,
                (ChannelType) SelectedChannelBarometric);

            // The CompensatedValues setter stays silent when the service returns a value equal to
            // the current one, so this call ensures a notification in every case.
            OnPropertyChanged(nameof(CompensatedValues));

            IsCompensationRunning = false;
        }

        private void ChangeRecord()
        {
            // Clears the barometric channel and then the record, returning the dialog to record
            // selection. The last CompensatedValues is kept.
            SelectedChannelBarometric = 0;
            SelectedRecord = null;
        }

        /// <summary>
        /// Checks channel ids in fixed preference order 2, then 3, then 15, and returns the first
        /// one the header contains. For example, header [3, 15] gives 3, and a header with none of
        /// them gives -1.
        /// </summary>
        private int GetPreferredPressureChannel(MeasurementFileFormat file)
        {
            if (file.Header.MeasurementDefinitionsInBody.Contains(2))
            {
                return 2;
            }
            else if (file.Header.MeasurementDefinitionsInBody.Contains(3))
            {
                return 3;
            }
            else if (file.Header.MeasurementDefinitionsInBody.Contains(15))
            {
                return 15;
            }

            return -1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Does nothing when no handler is subscribed. The name defaults to the calling member
            // through CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
