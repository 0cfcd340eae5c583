/*
 * Keeps one shared list of data records chosen for charting and turns that list into chart series.
 * Every add, remove or clear takes a lock, changes Records, and then rebuilds CurrentDataSeries
 * through GenerateDataSeries. That rebuild reuses any series that already exists for a record id
 * and channel name. It builds the rest from raw body values and from channels the calculation
 * engine derives. Before the calculation runs, entries with the same timestamp are removed using
 * the equality comparer at the bottom of the file. Change notifications let bound views follow
 * Records, CurrentDataSeries and CurrentChartSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Datasuite.Annotations;
using Datasuite.Mapping;
using Datasuite.Models.DataRecord;
using Datasuite.Models.Visualize;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.ChannelCalculation;
using CommonServiceLocator;
using Datasuite.Models.ChartSettings;

namespace Datasuite.Models
{
    public class SelectedDataRecords : INotifyPropertyChanged
    {
        public ICommand RecordSelected{get { return new RelayCommand<string>(SelectRecord); } }

        /// <summary>
        /// Each read builds a new command that removes the record whose RecordId equals the string
        /// parameter; the CurrentDataSeries setter raises a change for this property so that
        /// bindings fetch a fresh command.
        /// </summary>
        public ICommand RemoveCardCommand { get { return new RelayCommand<string>(RemoveItem); } }

        public ObservableCollection<DataRecord.DataRecord> Records { get; }

        /// <summary>
        /// Private, so Instance is the only way to get an object; both services are resolved from
        /// ServiceLocator here, so the locator must be configured before Instance is first read.
        /// </summary>
        private SelectedDataRecords()
        {
            Records = new ObservableCollection<DataRecord.DataRecord>();
            // Reports any add, remove or clear on the collection as a change of the Records
            // property itself, so bindings to the whole collection refresh too.
            Records.CollectionChanged += (sender, args) => OnPropertyChanged(nameof(Records));
            CurrentChartSettings = new ChartSettings.ChartSettings();
            CurrentDataSeries = new ObservableCollection<DataSerie>();
            _channelNameService = ServiceLocator.Current.GetInstance<IChannelNameService>();
            _mapper = ServiceLocator.Current.GetInstance<IMapping<DataRecord.DataRecord, MeasurementFileFormat>>();
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the object exists, and
        /// the inner test inside the lock stops two threads that both saw null from each building
        /// an instance.
        /// </summary>
        public static SelectedDataRecords Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SingletonLock)
                    {
                        // We must check if the instance is still null because it may have been
                        // initialized by another thread while we were waiting
                        // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                        if (_instance == null)
                            _instance = new SelectedDataRecords();
                    }
                }
                return _instance;
            }
        }

        public ChartSettings.ChartSettings CurrentChartSettings
        {
            get => _currentSettings;
            set
            {
                // Assigning the same reference, or an object that compares equal, raises no event.
                if (Equals(_currentSettings, value))
                {
                    return;
                }
                _currentSettings = value;
                OnPropertyChanged(nameof(CurrentChartSettings));
            }
        }

        public ObservableCollection<DataSerie> CurrentDataSeries
        {
            get => _currentDataSeries;
            set
            {
                if (Equals(_currentDataSeries, value))
                {
                    return;
                }
                _currentDataSeries = value;
                OnPropertyChanged(nameof(RemoveCardCommand));
                OnPropertyChanged(nameof(CurrentDataSeries));
            }
        }

        /// <summary>
        /// Builds a new collection on each call; when the caller assigns it to CurrentDataSeries,
        /// series for records no longer in Records are dropped because they are simply not copied
        /// over.
        /// </summary>
        public ObservableCollection<DataSerie> GenerateDataSeries()
        {
            var result = new ObservableCollection<DataSerie>();
            foreach (var rec in Records)
            {
                // The device type falls back to Unknown when DeviceInfo has no entry for the
                // header's device type.
                var channelInfos = _channelNameService.GetChannelsWithNames(rec.Header.UniqueSerialNumber,
                    DeviceInfo.GetInfo(rec.Header.DeviceType)?.DeviceType ?? DeviceType.Unknown);
                for (var i = 0; i < rec.AmountOfChannels; i++)
                {
                    // Single throws if no channel, or more than one, matches the i-th measurement
                    // definition, so every body column must map to exactly one named channel.
                    var channelInfo =
                        channelInfos.Single(x => x.MeasurementDefinitionId == rec.Header.MeasurementDefinitionsInBody[i]);

                    // The reuse key is record id plus channel name; SingleOrDefault throws if two
                    // current series share that pair.
                    var dataserie =
                        CurrentDataSeries.SingleOrDefault(x =>
                            x.RecordId == rec.Header.RecordId && x.ChannelName == channelInfo.Name);

                    if (dataserie != null)
                    {
                        // Datenserie exists already for measurement definition - no need to recalculate it again
                        result.Add(dataserie);
                        continue;
                    }

                    // Copies the index so the Select lambda, if it is enumerated later, reads this
                    // iteration's column instead of the shared loop variable, which ends equal to
                    // AmountOfChannels.
                    var i1 = i;
                    // An empty body gives DateTime.MinValue, but then no points are produced
                    // anyway.
                    var firstDatetime = rec.Body.FirstOrDefault()?.Time ?? DateTime.MinValue;

                    // Add new Dataserie
                    var ds = new DataSerie(rec.Body.Select(x => new DataPoint(x.Time, x.Time.Subtract(firstDatetime),
                            x.Values[i1].HasValue
                                ? UnitInfo.BaseToCurrent(x.Values[i1].Value, channelInfo.UnitType)
                                : x.Values[i1])),
                        channelInfo, rec.Header.RecordId, rec.Header.CustomAttributes?.RecordName);
                    result.Add(ds);
                }

                // Derived channels are computed from a mapped copy of the record with duplicate
                // timestamps removed, using the currently selected units.
                var mapped = _mapper.Map(rec);
                mapped.Body = FilterOutTimeDuplicatesFromDaylightSavingSwitch(mapped.Body);
                var calculationResult =
                    ChannelCalculationEngine.CalculateChannels(mapped, UnitInfo.CurrentUnits());
                // A null result means no derived channels for this record, so the loop moves on to
                // the next record.
                if (calculationResult == null)
                {
                    continue;
                }

                foreach (var calc in calculationResult)
                {
                    var channelInfo = calc.Key.ChannelInfo;
                    var dataserie =
                        CurrentDataSeries.SingleOrDefault(x =>
                            x.RecordId == rec.Header.RecordId && x.ChannelName == channelInfo.Name);

                    if (dataserie != null)
                    {
                        // Datenserie exists already for measurement definition - no need to recalculate it again
                        result.Add(dataserie);
                        continue;
                    }


                    // Offsets here are measured from the first time of the raw body, not from the
                    // filtered and sorted body handed to the engine.
                    var firstDatetime = rec.Body.FirstOrDefault()?.Time ?? DateTime.MinValue;

                    // Add new Dataserie
                    var ds = new DataSerie(calc.Value.Select(x => new DataPoint(x.Key, x.Key.Subtract(firstDatetime),
                            x.Value.HasValue
                                ? UnitInfo.BaseToCurrent(x.Value.Value, channelInfo.UnitType)
                                : x.Value)),
                        channelInfo, rec.Header.RecordId, rec.Header.CustomAttributes?.RecordName);
                    result.Add(ds);
                }
            }

            return result;
        }

        /// <summary>
        /// Distinct keeps the first measurement seen for each timestamp and then sorts ascending;
        /// for example, times 02:30, 02:45, 02:30 become 02:30 (the first one) and 02:45.
        /// </summary>
        private List<Measurements> FilterOutTimeDuplicatesFromDaylightSavingSwitch(List<Measurements> body)
        {
            return body.Distinct(new DistinctTimeInMeasurmentsComparer()).OrderBy(a => a.Time).ToList();
        }

        /// <summary>
        /// Replacing the whole collection through the setter raises the change events that bound
        /// views need.
        /// </summary>
        private void SelectionChanged()
        {
            CurrentDataSeries = GenerateDataSeries();
        }

        public void DeselectAll()
        {
            // Clearing and rebuilding happen under one lock, so no other add or remove can
            // interleave.
            lock (RecordListLock)
            {
                Records.Clear();
                SelectionChanged();
            }
        }

        public void AddItem(DataRecord.DataRecord record)
        {
            // If the dataset is already marked for presentation, return
            lock (RecordListLock)
            {
                // Records are deduplicated by RecordId only; a different object with an id already
                // present is ignored.
                var exists = Records.FirstOrDefault(rec => rec.Header.RecordId == record.Header.RecordId);
                if (exists != null)
                {
                    return;
                }

                Records.Add(record);
                SelectionChanged();
            }
        }

        /// <summary>
        /// Remove uses the collection's equality for the element type; if the record is not found,
        /// nothing is removed, but the series are still rebuilt.
        /// </summary>
        public void RemoveItem(DataRecord.DataRecord record)
        {
            lock (RecordListLock)
            {
                Records.Remove(record);
                SelectionChanged();
            }
        }

        public void RemoveItem(string name)
        {
            // If no RecordId matches, null is passed on and nothing is removed; AddItem keeps ids
            // unique, so at most one record added through it can match.
            RemoveItem(Records.SingleOrDefault(record => record.Header.RecordId == name));
            SelectionChanged();
        }

        private void SelectRecord(string name)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SingletonLock guards only creation, while RecordListLock serialises edits of Records;
        /// both are static because there is one instance.
        /// </summary>
        private static readonly object SingletonLock = new object();
        private static readonly object RecordListLock = new object();
        private readonly IChannelNameService _channelNameService;
        private readonly IMapping<DataRecord.DataRecord, MeasurementFileFormat> _mapper;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static SelectedDataRecords _instance;
        private ChartSettings.ChartSettings _currentSettings;
        private ObservableCollection<DataSerie> _currentDataSeries;
    }

    /// <summary>
    /// Two measurements are equal when their Time is equal, whatever their values; the hash uses
    /// Time alone so that it agrees with Equals.
    /// </summary>
    class DistinctTimeInMeasurmentsComparer : IEqualityComparer<Measurements>
    {
        public bool Equals(Measurements x, Measurements y)
        {
            return x.Time == y.Time;
        }

        public int GetHashCode(Measurements obj)
        {
            return obj.Time.GetHashCode();
        }
    }
}
