using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MitaTix.Shared.Entities.FileFormat;

namespace Datasuite.Models.DataRecord
{
    /// <inheritdoc cref="ICloneable" />
    /// <inheritdoc cref="INotifyPropertyChanged" />
    /// <summary>
    ///     model to be serialized for a downloaded Record, representing the full data from the devices
    /// </summary>
    public class DataRecord : MeasurementFileFormat, ICloneable, INotifyPropertyChanged
    {
        private ObservableCollection<DataRecordMeasurePoint> _body;
        private DataRecordHeader _header;

        /// <inheritdoc />
        public DataRecord()
        {
            this.Header = new DataRecordHeader();
            this.Body = new ObservableCollection<DataRecordMeasurePoint>();
        }

        /// <inheritdoc />
        /// <summary>
        ///     list of time and values downloaded
        /// </summary>
        public new ObservableCollection<DataRecordMeasurePoint> Body
        {
            // This hides the base Body. Code that holds the record as MeasurementFileFormat reads
            // the base member, not this collection.
            get => this._body;
            set
            {
                if (Equals(this._body, value))
                {
                    return;
                }

                this._body = value;
                // StartDate and EndDate are computed from Body, so replacing it announces them as
                // well. Adding to or removing from the current collection raises no notice for
                // them. An empty Body gives StartDate MinValue and EndDate MaxValue.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.StartDate)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.EndDate)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Body)));
            }
        }

        /// <inheritdoc />
        /// <summary>
        ///     data related to the Record(:=DataRecord) created in the desktop application
        /// </summary>
        public new DataRecordHeader Header
        {
            get => this._header;
            set
            {
                if (Equals(this._header, value))
                {
                    return;
                }

                this._header = value;
                base.Header = value;
                // ThumbnailPath and AmountOfChannels are derived from Header, so a new header
                // announces both. With RecordId 42 the path ends in Thumbnails\thmb_42.png under
                // the documents folder, where ChartImageService writes it. AmountOfChannels is 0 when no definitions
                // are set.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ThumbnailPath)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.AmountOfChannels)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Header)));
            }
        }

        /// <summary>
        ///     equal to the earliest time in the Body
        /// </summary>
        public DateTime StartDate => this.Body.FirstOrDefault()?.Time ?? DateTime.MinValue;

        /// <summary>
        ///     equal to the latest time in the Body
        /// </summary>
        public DateTime EndDate => this.Body.LastOrDefault()?.Time ?? DateTime.MaxValue;

        /// <summary>
        ///     location of the file containing the thumbnail for this Record
        /// </summary>
        public string ThumbnailPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "GARVIZA",
            "KolibriDesktop",
            "Thumbnails",
            $"thmb_{this.Header.RecordId}.png");

        /// <summary>
        ///     amount of channels in the Record
        /// </summary>
        public int AmountOfChannels => this.Header.MeasurementDefinitionsInBody?.Length ?? 0;

        /// <inheritdoc />
        public object Clone()
        {
            // Shallow copy: the clone shares the same Body collection and Header object with the
            // original.
            return this.MemberwiseClone();
        }

        /// <inheritdoc />
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event's backing field is NonSerialized, so handlers attached by views are not
        /// written out with the record.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    public class DataRecordCustomAttributes : MeasurementFileFormatCustomAttributes, ICloneable, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <inheritdoc />
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    public class DataRecordHeader : MeasurementFileFormatHeader, ICloneable, INotifyPropertyChanged
    {
        private DataRecordCustomAttributes _customAttributes;

        /// <inheritdoc />
        public new DataRecordCustomAttributes CustomAttributes
        {
            // This hides the base CustomAttributes. Reads through the base header type see the
            // base member instead.
            get => this._customAttributes;
            set
            {
                if (Equals(this._customAttributes, value))
                {
                    return;
                }

                this._customAttributes = value;
                base.CustomAttributes = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CustomAttributes)));
            }
        }

        /// <inheritdoc />
        public object Clone()
        {
            // Shallow copy: the clone shares the same CustomAttributes object.
            return this.MemberwiseClone();
        }

        /// <inheritdoc />
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// One timestamp with an array of channel values, any of which may be null.
    /// </summary>
    public class DataRecordMeasurePoint : Measurements, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public DataRecordMeasurePoint(DateTime time, double?[] values)
        {
            this.Time = time;
            this.Values = values;
        }

        /// <inheritdoc />
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
