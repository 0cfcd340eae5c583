/*
 * Filters and sorts a sequence of data records for display by installing a predicate on the
 * sequence's default collection view. An item must pass a case-insensitive text search over header
 * fields and an optional window on its end date. Setting the search text or either date refreshes
 * the view at once, so bound lists re-filter without further calls. Records with the latest start
 * date come first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using Datasuite.Models.DataRecord;

namespace Datasuite.Models
{
    public class DataRecordFilter : INotifyPropertyChanged
    {
        private string _recordFilterText;
        private DateTime? _recordedAfter;
        private DateTime? _recordedBefore;
        private ICollectionView _filteredRecords;

        /// <summary>
        ///     Gets or sets the collection of filtered records.
        /// </summary>
        public ICollectionView FilteredRecords
        {
            get => _filteredRecords;
            set
            {
                if (Equals(_filteredRecords, value)) return;
                _filteredRecords = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilteredRecords)));
            }
        }

        public string RecordFilterText
        {
            get => _recordFilterText;
            set
            {
                if (string.Equals(_recordFilterText, value)) return;
                _recordFilterText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordFilterText)));
                // Refresh re-runs GetFilters over every item; the property event is raised first,
                // so listeners see the new text before the list changes.
                FilteredRecords.Refresh();
            }
        }

        public DateTime? RecordedAfter
        {
            get => _recordedAfter;
            set
            {
                if (Nullable.Equals(_recordedAfter, value)) return;
                _recordedAfter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordedAfter)));
                FilteredRecords.Refresh();
            }
        }

        public DateTime? RecordedBefore
        {
            get => _recordedBefore;
            set
            {
                if (Nullable.Equals(_recordedBefore, value)) return;
                _recordedBefore = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordedBefore)));
                FilteredRecords.Refresh();
            }
        }

        /// <summary>
        /// ApplyFilters must run first, because FilteredRecords is null until it has fetched the
        /// view that the sort description is added to.
        /// </summary>
        public DataRecordFilter(IEnumerable<DataRecord.DataRecord> allMeasurements)
        {
            ApplyFilters(allMeasurements);
            FilteredRecords.SortDescriptions.Add(
                new SortDescription(nameof(DataRecord.DataRecord.StartDate),
                    ListSortDirection.Descending));
        }

        public void ApplyFilters(object value)
        {
            // GetDefaultView returns the view shared by everything bound to the same collection,
            // so this filter affects those bindings too; a view fetched by a later call does not
            // get the constructor's sort description.
            FilteredRecords = CollectionViewSource.GetDefaultView(value);
            FilteredRecords.Filter = GetFilters;
        }

        public bool GetFilters(object item)
        {
            return HeaderFilter(item)
                   && DataRecordRecordedBeforeFilter(item)
                   && DataRecordRecordedAfterFilter(item);
        }

        private bool DataRecordRecordedAfterFilter(object item)
        {
            if (RecordedAfter == null)
                return true;
            // EndDate is compared, not StartDate, and strictly: a record ending exactly at
            // RecordedAfter is excluded. An item that is not a DataRecord gives a null end date,
            // which makes the lifted comparison false.
            var endDate = (item as DataRecord.DataRecord)?.EndDate;
            return endDate > RecordedAfter;
        }

        private bool DataRecordRecordedBeforeFilter(object item)
        {
            if (RecordedBefore == null)
                return true;
            // Strict as well, so a record ending exactly at RecordedBefore is excluded too.
            var endDate = (item as DataRecord.DataRecord)?.EndDate;
            return endDate < RecordedBefore;
        }

        private bool HeaderFilter(object item)
        {
            // Null or empty text lets every item through, including items that are not DataRecord.
            if (string.IsNullOrEmpty(RecordFilterText))
                return true;
            // Matches when the text occurs anywhere in one of six header strings, ignoring case
            // under the current culture; "abc" matches a device name "XABCY". A null Header turns
            // each IndexOf result into null, and null >= 0 is false, so such records are hidden.
            return item is DataRecord.DataRecord record &&
                   (record.Header?.CustomAttributes?.RecordName.IndexOf(RecordFilterText,
                        StringComparison.CurrentCultureIgnoreCase) >=
                    0 ||
                    record.Header?.RecordId.IndexOf(RecordFilterText,
                        StringComparison.CurrentCultureIgnoreCase) >=
                    0 ||
                    record.Header?.DeviceName.IndexOf(RecordFilterText,
                        StringComparison.CurrentCultureIgnoreCase) >=
                    0 ||
                    record.Header?.DeviceType.IndexOf(RecordFilterText,
                        StringComparison.CurrentCultureIgnoreCase) >=
                    0 ||
                    record.Header?.SerialNumber.IndexOf(RecordFilterText,
                        StringComparison.CurrentCultureIgnoreCase) >=
                    0 ||
                    record.Header?.UniqueSerialNumber.IndexOf(RecordFilterText,
                        StringComparison.CurrentCultureIgnoreCase) >=
                    0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
