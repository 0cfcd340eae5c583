/*
 * Holds the time/value points of one channel in one record, along with the channel's name and
 * unit, the record's id and name, graph settings, and the most recent value. Both constructors
 * copy name and unit from the ChannelInfo and build the GraphSettings from the channel name,
 * record id and a colour parsed from the channel's colour code. New points arrive through
 * AddDataPoint, which appends them and keeps LastValue in step. Every setter compares before
 * assigning, so PropertyChanged fires only on a real change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Datasuite.Annotations;
using Datasuite.Models.ChartSettings;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Units;

namespace Datasuite.Models.Visualize
{
    public class DataSerie : INotifyPropertyChanged
    {
        private ObservableCollection<DataPoint> serieCollection;
        private UnitType unitType;
        private string channelName;
        private string recordId;
        private string recordName;
        private GraphSettings setting;
        private double? lastValue;

        /// <summary>
        /// Starts with an empty series, so LastOrDefault yields null and LastValue stays null; that
        /// null matches the field's default, so no change is raised.
        /// </summary>
        public DataSerie(ChannelInfo channelInfo, string recordId, string recordName)
        {
            this.ChannelName = channelInfo.Name;
            this.RecordId = recordId;
            this.RecordName = recordName;
            this.UnitType = channelInfo.UnitType;
            this.Setting = new GraphSettings(channelInfo.Name, recordId, ConvertColor(channelInfo));
            this.SerieCollection = new ObservableCollection<DataPoint>();
            this.LastValue = this.SerieCollection.LastOrDefault()?.Value;
        }

        /// <summary>
        /// The points are copied into a new ObservableCollection, so later changes to the source
        /// sequence do not reach this series. LastValue takes the value of the final point in
        /// enumeration order, e.g. points (t1, 3.5), (t2, null) give null.
        /// </summary>
        public DataSerie(
            System.Collections.Generic.IEnumerable<DataPoint> serieCollection,
            ChannelInfo channelInfo,
            string recordId,
            string recordName)
        {
            this.ChannelName = channelInfo.Name;
            this.RecordId = recordId;
            this.RecordName = recordName;
            this.UnitType = channelInfo.UnitType;
            this.Setting = new GraphSettings(channelInfo.Name, recordId, ConvertColor(channelInfo));
            this.SerieCollection = new ObservableCollection<DataPoint>(serieCollection);
            this.LastValue = this.SerieCollection.LastOrDefault()?.Value;
        }

        /// <summary>
        /// Falls back to black when the channel has no colour code, or when the converter returns
        /// null; otherwise the code string, e.g. "#FF0000", is parsed by the WPF ColorConverter and
        /// unboxed to a Color.
        /// </summary>
        private static Color ConvertColor(ChannelInfo channelInfo)
        {
            var newColor = Colors.Black;
            if (channelInfo.ColorCode != null)
            {
                newColor = (Color)(ColorConverter.ConvertFromString(channelInfo.ColorCode) ?? Colors.Black);
            }

            return newColor;
        }

        /// <summary>
        /// LastValue follows the added value even when it is null. The extra SerieCollection
        /// notification fires although the collection instance is unchanged, so bindings on this
        /// property re-read it in addition to the collection's own CollectionChanged event.
        /// </summary>
        public void AddDataPoint(DateTime time, double? value)
        {
            this.SerieCollection.Add(new DataPoint(time, value));
            this.LastValue = value;
            this.OnPropertyChanged(nameof(this.SerieCollection));
        }

        public ObservableCollection<DataPoint> SerieCollection
        {
            get => this.serieCollection;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check;
                // assigning the same instance raises nothing.
                if (Equals(this.serieCollection, value))
                {
                    return;
                }

                this.serieCollection = value;
                this.OnPropertyChanged();
            }
        }

        public UnitType UnitType
        {
            get => this.unitType;
            set
            {
                if (this.unitType == value)
                {
                    return;
                }

                this.unitType = value;
                this.OnPropertyChanged();
            }
        }

        public string ChannelName
        {
            get => this.channelName;
            set
            {
                if (string.Equals(this.channelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.channelName = value;
                this.OnPropertyChanged();
            }
        }

        public string RecordId
        {
            get => this.recordId;
            set
            {
                if (string.Equals(this.recordId, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.recordId = value;
                this.OnPropertyChanged();
            }
        }

        public string RecordName
        {
            get => this.recordName;
            set
            {
                if (string.Equals(this.recordName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.recordName = value;
                this.OnPropertyChanged();
            }
        }

        public GraphSettings Setting
        {
            get => this.setting;
            set
            {
                if (Equals(this.setting, value))
                {
                    return;
                }

                this.setting = value;
                this.OnPropertyChanged();
            }
        }

        public double? LastValue
        {
            get => this.lastValue;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares values, so
                // adding 2.0 twice in a row raises only one change.
                if (Nullable.Equals(this.lastValue, value))
                {
                    return;
                }

                this.lastValue = value;
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name; AddDataPoint passes its property
        /// name explicitly because it is not a setter.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
