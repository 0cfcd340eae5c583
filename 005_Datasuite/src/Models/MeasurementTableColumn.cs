/*
 * Holds whether one measurement table column is shown and where it sits in the column order, and
 * raises PropertyChanged when either value changes.
 */
using System.ComponentModel;

namespace Datasuite.Models
{
    public class MeasurementTableColumn : INotifyPropertyChanged
    {
        private bool _isVisible;
        private int _order;

        public MeasurementTableColumn(bool isVisible, int order)
        {
            IsVisible = isVisible;
            Order = order;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        public int Order
        {
            get => _order;
            set
            {
                // Order is not checked against other columns, so keeping positions unique is up to
                // whoever assigns them; MeasurementTableOrganizer starts them at 0 through 10.
                if (_order == value) return;
                _order = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Order)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
