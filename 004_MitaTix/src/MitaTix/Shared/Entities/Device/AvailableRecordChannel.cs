using System.ComponentModel;

namespace MitaTix.Shared.Entities.Device
{
    /// <summary>A channel the device can record, and whether recording of it is on.</summary>
    public class AvailableRecordChannel : INotifyPropertyChanged
    {
        private bool _isChannelActive;

        public string RecordChannelName { get; set; }

        public bool IsChannelActive
        {
            get => _isChannelActive;
            set
            {
                if (_isChannelActive == value) return;
                _isChannelActive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChannelActive)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A copy without the listeners of this one.</summary>
        public AvailableRecordChannel Clone() =>
            new AvailableRecordChannel { RecordChannelName = RecordChannelName, IsChannelActive = IsChannelActive };
    }
}
