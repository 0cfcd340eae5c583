/*
 * Holds a single chart point: a timestamp, an offset from a reference time, and an optional value,
 * with a change notification for each property.
 */
using System;
using System.ComponentModel;

namespace Datasuite.Models.Visualize
{
    public class DataPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// This form leaves TimeSpan at its default of zero.
        /// </summary>
        public DataPoint(DateTime date, double? value)
        {
            Date = date;
            Value = value;
        }
        /// <summary>
        /// SelectedDataRecords passes the offset from a record's first measurement time here.
        /// </summary>
        public DataPoint(DateTime date, TimeSpan timeSpan, double? value)
        {
            Date = date;
            TimeSpan = timeSpan;
            Value = value;
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                // Each setter raises PropertyChanged only when the new value differs.
                if (Equals(_date, value))
                {
                    return;
                }

                _date = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Date)));
            }
        }

        public TimeSpan TimeSpan
        {
            get => _timeSpan;
            set
            {
                if (Equals(_timeSpan, value))
                {
                    return;
                }

                _timeSpan = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimeSpan)));
            }
        }

        public double? Value
        {
            get => _value;
            set
            {
                // Equals treats two nulls as equal, so setting null twice raises only one event.
                if (Equals(_value, value))
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private DateTime _date;
        private TimeSpan _timeSpan;
        private double? _value;
    }
}
