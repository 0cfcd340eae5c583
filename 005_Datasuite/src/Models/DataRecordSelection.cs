/*
 * Pairs one data record with a selection flag, raising PropertyChanged when either the record or
 * the flag changes, so a list can bind a check box to it.
 */
using System.ComponentModel;

namespace Datasuite.Models
{
    public class DataRecordSelection : INotifyPropertyChanged
    {
        private DataRecord.DataRecord _record;
        private bool _isSelected;

        /// <summary>
        /// Records start unselected when no flag is given.
        /// </summary>
        public DataRecordSelection(DataRecord.DataRecord record) : this(record, false)
        {
        }

        public DataRecordSelection(DataRecord.DataRecord record, bool isSelected)
        {
            Record = record;
            IsSelected = isSelected;
        }

        public DataRecord.DataRecord Record
        {
            get => _record;
            set
            {
                // Static object.Equals skips the same reference or a record equal under whatever
                // Equals its type defines, so neither is stored nor announced.
                if (Equals(_record, value)) return;
                _record = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Record)));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
