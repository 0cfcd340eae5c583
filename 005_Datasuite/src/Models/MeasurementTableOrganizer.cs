/*
 * Keeps one MeasurementTableColumn for each of eleven record table columns and sets their default
 * visibility and order. The organizer raises PropertyChanged only when a whole column object is
 * replaced; toggling IsVisible or Order raises the event on that column alone, because the
 * organizer does not subscribe to its columns. Code that reacts to layout changes therefore has to
 * listen on the columns as well as on the organizer.
 */
using System.ComponentModel;

namespace Datasuite.Models
{
    public class MeasurementTableOrganizer : INotifyPropertyChanged
    {
        private MeasurementTableColumn _recordName;
        /// <summary>
        /// The backing field is spelled _recordID while the property, and the name its notification
        /// carries, is RecordId.
        /// </summary>
        private MeasurementTableColumn _recordID;
        private MeasurementTableColumn _measurementsPerChannel;
        private MeasurementTableColumn _firstMeasurement;
        private MeasurementTableColumn _lastMeasurement;
        private MeasurementTableColumn _deviceName;
        private MeasurementTableColumn _deviceType;
        private MeasurementTableColumn _serialNumber;
        private MeasurementTableColumn _uniqueSerialNumber;
        private MeasurementTableColumn _recordCreation;
        private MeasurementTableColumn _origin;

        /// <summary>
        /// Four columns are visible and lead the table by default, FirstMeasurement, RecordName,
        /// RecordCreation and MeasurementsPerChannel at positions 0 to 3; the other seven are
        /// hidden at positions 4 to 10, so each position from 0 to 10 is used once.
        /// </summary>
        public MeasurementTableOrganizer()
        {
            FirstMeasurement = new MeasurementTableColumn(true, 0);
            RecordName = new MeasurementTableColumn(true, 1);
            RecordCreation = new MeasurementTableColumn(true, 2);
            MeasurementsPerChannel = new MeasurementTableColumn(true, 3);
            RecordId = new MeasurementTableColumn(false, 4);
            LastMeasurement = new MeasurementTableColumn(false, 5);
            DeviceName = new MeasurementTableColumn(false, 6);
            DeviceType = new MeasurementTableColumn(false, 7);
            SerialNumber = new MeasurementTableColumn(false, 8);
            UniqueSerialNumber = new MeasurementTableColumn(false, 9);
            Origin = new MeasurementTableColumn(false, 10);
        }

        public MeasurementTableColumn RecordName
        {
            get => _recordName;
            set
            {
                // MeasurementTableColumn does not override Equals, so this is a reference check:
                // assigning a new column with the same IsVisible and Order still raises the event.
                if (Equals(_recordName, value)) return;
                _recordName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordName)));
            }
        }

        public MeasurementTableColumn RecordId
        {
            get => _recordID;
            set
            {
                if (Equals(_recordID, value)) return;
                _recordID = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordId)));
            }
        }

        public MeasurementTableColumn MeasurementsPerChannel
        {
            get => _measurementsPerChannel;
            set
            {
                if (Equals(_measurementsPerChannel, value)) return;
                _measurementsPerChannel = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MeasurementsPerChannel)));
            }
        }

        public MeasurementTableColumn FirstMeasurement
        {
            get => _firstMeasurement;
            set
            {
                if (Equals(_firstMeasurement, value)) return;
                _firstMeasurement = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FirstMeasurement)));
            }
        }

        public MeasurementTableColumn LastMeasurement
        {
            get => _lastMeasurement;
            set
            {
                if (Equals(_lastMeasurement, value)) return;
                _lastMeasurement = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastMeasurement)));
            }
        }

        /// <summary>
        /// DeviceName, DeviceType, SerialNumber and UniqueSerialNumber sit at positions 6 to 9 and
        /// match header fields that DataRecordFilter searches, but hiding them here does not take
        /// them out of that search.
        /// </summary>
        public MeasurementTableColumn DeviceName
        {
            get => _deviceName;
            set
            {
                if (Equals(_deviceName, value)) return;
                _deviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeviceName)));
            }
        }

        public MeasurementTableColumn DeviceType
        {
            get => _deviceType;
            set
            {
                if (Equals(_deviceType, value)) return;
                _deviceType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeviceType)));
            }
        }

        public MeasurementTableColumn SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (Equals(_serialNumber, value)) return;
                _serialNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SerialNumber)));
            }
        }

        public MeasurementTableColumn UniqueSerialNumber
        {
            get => _uniqueSerialNumber;
            set
            {
                if (Equals(_uniqueSerialNumber, value)) return;
                _uniqueSerialNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UniqueSerialNumber)));
            }
        }

        /// <summary>
        /// RecordCreation is declared near the end but shown third by default, so declaration order
        /// says nothing about display order; only Order does.
        /// </summary>
        public MeasurementTableColumn RecordCreation
        {
            get => _recordCreation;
            set
            {
                if (Equals(_recordCreation, value)) return;
                _recordCreation = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordCreation)));
            }
        }

        public MeasurementTableColumn Origin
        {
            get => _origin;
            set
            {
                if (Equals(_origin, value)) return;
                _origin = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Origin)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter builds its own PropertyChangedEventArgs with nameof, so renaming a property
        /// renames the event it raises.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
