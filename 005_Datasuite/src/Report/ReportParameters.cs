/*
 * Holds the settings for building a report: a title, an image path and an output path, a start and
 * end time, free-form string options, and four string arrays, each paired with a bool flag. It
 * raises PropertyChanged whenever one of them is set to a different value. Each setter first
 * compares the new value with its backing field and returns early on a match, so setting the same
 * value again raises no event. Strings are compared by content, DateTimes by value, and the
 * dictionary and arrays through object Equals.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Datasuite.Annotations;
using Datasuite.ObservableDictionary;

namespace Datasuite.Report
{
    public class ReportParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// The three strings start empty and the dictionary starts new and empty, so none of them
        /// is null. StartTime and EndTime stay at default(DateTime), and the four arrays stay null.
        /// No handler can be attached yet, so these setter calls raise nothing.
        /// </summary>
        public ReportParameters()
        {
            Title = string.Empty;
            ImagePath = string.Empty;
            ReportFilePath = string.Empty;
            OptionalParameters = new ObservableDictionary<string, string>();
        }

        /// <summary>
        /// Arguments are stored through the setters exactly as given, with no null checks, so nulls
        /// pass through. The arrays stay null and the times stay at their default.
        /// </summary>
        public ReportParameters(string title, string imagePath, string reportFilePath, ObservableDictionary<string, string> optionalParameters)
        {
            Title = title;
            ImagePath = imagePath;
            OptionalParameters = optionalParameters;
            ReportFilePath = reportFilePath;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private string _title;
        private string _imagePath;
        private string _reportFilePath;
        private DateTime _startTime;
        private DateTime _endTime;
        private ObservableDictionary<string, string> _optionalParameters;
        private string[] _recordNames;
        private bool _printRecordNames;
        private string[] _deviceNames;
        private bool _printDeviceNames;
        private string[] _deviceTypes;
        private bool _printDeviceTypes;
        private string[] _serialNumers;
        private bool _printSerialNumbers;

        public string Title
        {
            get { return _title; }
            set
            {
                // The static string.Equals compares by ordinal content and treats two nulls as
                // equal. For example, changing from null to "" still notifies, because null and ""
                // differ.
                if (string.Equals(_title, value)) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (string.Equals(_imagePath, value)) return;
                _imagePath = value;
                OnPropertyChanged();
            }
        }

        public string ReportFilePath
        {
            get { return _reportFilePath; }
            set
            {
                if (string.Equals(_reportFilePath, value)) return;
                _reportFilePath = value;
                OnPropertyChanged();
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                // DateTime equality compares ticks only and ignores Kind, so changing only the
                // Kind of an equal time raises no event.
                if (DateTime.Equals(_startTime, value)) return;
                _startTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                if (DateTime.Equals(_endTime, value)) return;
                _endTime = value;
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<string, string> OptionalParameters
        {
            get { return _optionalParameters; }
            set
            {
                // Changes made inside the dictionary do not pass through this setter, so this
                // class raises no PropertyChanged for them.
                if (Equals(_optionalParameters, value)) return;
                _optionalParameters = value;
                OnPropertyChanged();
            }
        }

        public string[] RecordNames
        {
            get { return _recordNames; }
            set
            {
                // Arrays compare by reference, so assigning a new array with the same contents
                // still notifies. Changing elements of the current array in place raises nothing.
                if (Equals(_recordNames, value)) return;
                _recordNames = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Nothing in this class ties this flag to RecordNames; each one notifies on its own.
        /// </summary>
        public bool PrintRecordNames
        {
            get { return _printRecordNames; }
            set
            {
                if (_printRecordNames == value) return;
                _printRecordNames = value;
                OnPropertyChanged();
            }
        }

        public string[] DeviceNames
        {
            get { return _deviceNames; }
            set
            {
                if (Equals(_deviceNames, value)) return;
                _deviceNames = value;
                OnPropertyChanged();
            }
        }

        public bool PrintDeviceNames
        {
            get { return _printDeviceNames; }
            set
            {
                if (_printDeviceNames == value) return;
                _printDeviceNames = value;
                OnPropertyChanged();
            }
        }

        public string[] DeviceTypes
        {
            get { return _deviceTypes; }
            set
            {
                if (Equals(_deviceTypes, value)) return;
                _deviceTypes = value;
                OnPropertyChanged();
            }
        }

        public bool PrintDeviceTypes
        {
            get { return _printDeviceTypes; }
            set
            {
                if (_printDeviceTypes == value) return;
                _printDeviceTypes = value;
                OnPropertyChanged();
            }
        }

        public string[] SerialNumbers
        {
            get { return _serialNumers; }
            set
            {
                if (Equals(_serialNumers, value)) return;
                _serialNumers = value;
                OnPropertyChanged();
            }
        }

        public bool PrintSerialNumbers
        {
            get { return _printSerialNumbers; }
            set
            {
                if (_printSerialNumbers == value) return;
                _printSerialNumbers = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a bare OnPropertyChanged()
        /// inside the Title setter reports "Title". The null-conditional invoke does nothing when
        /// there are no subscribers. The method is virtual, so subclasses can add to or replace the
        /// notification.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
