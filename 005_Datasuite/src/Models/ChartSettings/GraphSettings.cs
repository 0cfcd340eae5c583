/*
 * Holds the display settings of a single graph and raises PropertyChanged on each real change,
 * plus a separate GraphTypeChanged event when the graph type changes. The constructor remembers
 * the given color as the standard color before applying it, and LoadStandardValues sets the
 * remaining defaults. IsModified reports whether any value differs from that baseline.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Datasuite.Annotations;

namespace Datasuite.Models.ChartSettings
{
    /// <summary>
    /// Needed settings for a graph in a chart.
    /// </summary>
    public class GraphSettings : INotifyPropertyChanged
    {
        private string _channelName;
        private string _recordName;
        private Color _color;
        private bool _trendline;
        private Color _trendlineColor;
        private double _strokeThickness;
        private Color _standardColor;
        private GraphType _graphType;
        private bool _isVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphSettings"/> class.
        /// </summary>
        /// <param name="channelName">The graph's channel name.</param>
        /// <param name="recordName">The graph's record name.</param>
        /// <param name="color">The graph's color.</param>
        public GraphSettings(string channelName, string recordName, Color color)
        {
            ChannelName = channelName;
            RecordName = recordName;
            // The field is assigned directly and only here, so it keeps the constructor's color as
            // the baseline that IsModified compares Color against.
            _standardColor = color;
            Color = color;
            LoadStandardValues();
        }

        private void LoadStandardValues()
        {
            IsVisible = true;
            StrokeThickness = 2.0;
            Trendline = false;
            GraphType = GraphType.Line;
            TrendlineColor = Colors.Black;
        }

        public bool IsModified()
        {
            // This is true when the graph is hidden, the thickness is more than 0.1 away from 2.0,
            // a trendline is on, the type is not Line, the trendline color is not black, or the
            // color differs from the standard color. A thickness of 2.05 counts as unmodified,
            // while 2.2 counts as modified.
            return !(IsVisible && !(Math.Abs(StrokeThickness - 2.0) > 0.1) && !Trendline && GraphType == GraphType.Line && TrendlineColor == Colors.Black) || _standardColor != Color;
        }

        public string ChannelName
        {
            get { return _channelName; }
            set
            {
                // The comparison is ordinal and case-sensitive, and two nulls count as equal, so
                // no event is raised for them.
                if (string.Equals(_channelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _channelName = value;
                OnPropertyChanged();
            }
        }

        public string RecordName
        {
            get { return _recordName; }
            set
            {
                if (string.Equals(_recordName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _recordName = value;
                OnPropertyChanged();
            }
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                // The static Color.Equals compares the two colors by value, not by reference.
                if (Color.Equals(_color, value))
                {
                    return;
                }

                _color = value;
                OnPropertyChanged();
            }
        }

        public bool Trendline
        {
            get { return _trendline; }
            set
            {
                if (_trendline == value)
                {
                    return;
                }

                _trendline = value;
                OnPropertyChanged();
            }
        }

        public Color TrendlineColor
        {
            get { return _trendlineColor; }
            set
            {
                if (Color.Equals(_trendlineColor, value))
                {
                    return;
                }

                _trendlineColor = value;
                OnPropertyChanged();
            }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                // Exact double equality is used here, so any difference, however small, raises the
                // event.
                if (_strokeThickness == value)
                {
                    return;
                }

                _strokeThickness = value;
                OnPropertyChanged();
            }
        }

        public GraphType GraphType
        {
            get { return _graphType; }
            set
            {
                if (_graphType == value)
                {
                    return;
                }

                _graphType = value;
                OnPropertyChanged();
                // This is raised after PropertyChanged and carries the same property name.
                // Listeners can subscribe to type changes alone without filtering every property
                // notification.
                GraphTypeChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GraphType)));
            }
        }

        public event PropertyChangedEventHandler GraphTypeChanged;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
