using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Datasuite.Annotations;
using MitaTix.Shared.Entities.Units;

namespace Datasuite.Models.ChartSettings
{
    /// <summary>
    /// Needed settings for an axis in a chart.
    /// </summary>
    public class AxisSettings : IEquatable<AxisSettings>, INotifyPropertyChanged
    {
        private double? _minimum;
        private double? _maximum;
        private bool _isDatetimeAxis;
        private bool _scrollbarVisible;
        private bool _gridLinesVisible;
        private bool _opposedPosition;
        private bool _isInversed;
        private bool _visible;
        private double _zoomPosition;
        private double _zoomFactor;
        private double? _minimumDatetime;
        private double? _maximumDatetime;
        private bool _displayAsTimeSpan;
        private UnitType _unitType;

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisSettings"/> class.
        /// </summary>
        /// <param name="opposedPosition">if set to true, the axis is to be displayed in an opposed position.</param>
        /// <param name="isDatetimeAxis">if set to true, the axis's graph value-type is datetime.</param>
        /// <param name="gridLines">if set to true, the axis's mayor gridlines are to be shown.</param>
        /// <param name="unitType">The axis's graph's unit type.</param>
        public AxisSettings(bool opposedPosition, bool isDatetimeAxis, bool gridLines, UnitType unitType)
        {
            // These four values come from the caller, and LoadStandardValues fills the rest.
            // Minimum, Maximum and both datetime bounds stay null. No listener can be attached
            // yet, so these PropertyChanged calls reach nobody.
            OpposedPosition = opposedPosition;
            GridLinesVisible = gridLines;
            IsDatetimeAxis = isDatetimeAxis;
            UnitType = unitType;
            LoadStandardValues();
        }

        /// <summary>
        /// These are the defaults for settings not passed to the constructor. ZoomFactor is set
        /// explicitly because its field would otherwise start at 0, not 1.
        /// </summary>
        private void LoadStandardValues()
        {
            ScrollbarVisible = false;
            IsInversed = false;
            Visible = true;
            DisplayAsTimeSpan = false;
            ZoomPosition = 0;
            ZoomFactor = 1;
        }

        public bool IsDatetimeAxis
        {
            get { return _isDatetimeAxis; }
            set
            {
                // Setters return early on an unchanged value, so PropertyChanged fires only on
                // real changes.
                if (_isDatetimeAxis == value)
                {
                    return;
                }

                _isDatetimeAxis = value;
                OnPropertyChanged();
            }
        }

        public bool ScrollbarVisible
        {
            get { return _scrollbarVisible; }
            set
            {
                if (_scrollbarVisible == value)
                {
                    return;
                }

                _scrollbarVisible = value;
                OnPropertyChanged();
            }
        }

        public bool GridLinesVisible
        {
            get { return _gridLinesVisible; }
            set
            {
                if (_gridLinesVisible == value)
                {
                    return;
                }

                _gridLinesVisible = value;
                OnPropertyChanged();
            }
        }

        public bool OpposedPosition
        {
            get { return _opposedPosition; }
            set
            {
                if (_opposedPosition == value)
                {
                    return;
                }

                _opposedPosition = value;
                OnPropertyChanged();
            }
        }

        public bool IsInversed
        {
            get { return _isInversed; }
            set
            {
                if (_isInversed == value)
                {
                    return;
                }

                _isInversed = value;
                OnPropertyChanged();
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                {
                    return;
                }

                _visible = value;
                OnPropertyChanged();
            }
        }

        public double? Minimum
        {
            get { return _minimum; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different.
                if (Nullable.Equals(_minimum, value))
                {
                    return;
                }

                // Only when both bounds are set and the new minimum is not below the maximum, the
                // minimum becomes the maximum less 10 % of its size (less 1 for a zero maximum), so
                // it stays below a negative maximum too. For example, maximum 100 with a requested
                // minimum of 150 stores 90, maximum -100 stores -110. A null on either side skips
                // the check. The early return compares against the requested value, so repeating
                // an out-of-range request raises PropertyChanged again.
                _minimum = value >= _maximum && (_maximum.HasValue && value.HasValue) ? _maximum - (_maximum == 0 ? 1 : Math.Abs(_maximum.Value) * 0.1) : value;
                OnPropertyChanged();
            }
        }

        public double? Maximum
        {
            get { return _maximum; }
            set
            {
                if (Nullable.Equals(_maximum, value))
                {
                    return;
                }

                // This mirrors Minimum: a maximum not above a set minimum becomes the minimum plus
                // 10 % of its size (plus 1 for a zero minimum). For example, minimum 50 with a
                // requested maximum of 20 stores 55, minimum -50 stores -45. Each bound is checked
                // only against the other's current value, so order matters when both move. From
                // 10..20 to 30..40, setting Minimum first stores 18 (90 % of 20) and ends at
                // 18..40. Setting Maximum first gives 30..40.
                _maximum = value <= _minimum && (_minimum.HasValue && value.HasValue) ? _minimum + (_minimum == 0 ? 1 : Math.Abs(_minimum.Value) * 0.1) : value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double ZoomPosition
        {
            get { return _zoomPosition; }
            set
            {
                // For doubles, == is false for NaN, so assigning NaN raises PropertyChanged every
                // time.
                if (_zoomPosition == value)
                {
                    return;
                }

                _zoomPosition = value;
                OnPropertyChanged();
            }
        }

        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                if (_zoomFactor == value)
                {
                    return;
                }

                _zoomFactor = value;
                OnPropertyChanged();
            }
        }

        public double? MinimumDatetime
        {
            get { return _minimumDatetime; }
            set
            {
                if (Nullable.Equals(_minimumDatetime, value))
                {
                    return;
                }

                // Unlike Minimum and Maximum, the datetime bounds are stored as given, with no
                // ordering check against each other.
                _minimumDatetime = value;
                OnPropertyChanged();
            }
        }

        public double? MaximumDatetime
        {
            get { return _maximumDatetime; }
            set
            {
                if (Nullable.Equals(_maximumDatetime, value))
                {
                    return;
                }

                _maximumDatetime = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayAsTimeSpan
        {
            get { return _displayAsTimeSpan; }
            set
            {
                if (_displayAsTimeSpan == value)
                {
                    return;
                }

                _displayAsTimeSpan = value;
                OnPropertyChanged();
            }
        }

        public UnitType UnitType
        {
            get { return _unitType; }
            set
            {
                if (_unitType == value)
                {
                    return;
                }

                _unitType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is value equality over all fourteen settings. ChartSettings relies on it to skip
        /// assigning an axis with identical settings. Nullable bounds compare equal when both are
        /// null.
        /// </summary>
        public bool Equals(AxisSettings other)
        {
            if ((object)other == null)
            {
                return false; // Nothing can be equal to null.
            }

            // Are instances same?
            return ReferenceEquals(this, other) || (IsDatetimeAxis == other.IsDatetimeAxis && ScrollbarVisible == other.ScrollbarVisible &&
                GridLinesVisible == other.GridLinesVisible && OpposedPosition == other.OpposedPosition && IsInversed == other.IsInversed &&
                Visible == other.Visible && Minimum.Equals(other.Minimum) && Maximum.Equals(other.Maximum) && ZoomPosition.Equals(other.ZoomPosition) &&
                ZoomFactor.Equals(other.ZoomFactor) && MinimumDatetime.Equals(other.MinimumDatetime) && MaximumDatetime.Equals(other.MaximumDatetime) &&
                DisplayAsTimeSpan == other.DisplayAsTimeSpan && UnitType == other.UnitType);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false; // Nothing can be equal to null.
            }

            if (ReferenceEquals(this, obj))
            {
                return true; // Are instances same?
            }

            // The type must match exactly, so a derived instance is never equal to a base one with
            // the same values.
            if (obj.GetType() != GetType())
            {
                return false; // If cast is invalid to AxisSettings, can't be equal.
            }

            return Equals((AxisSettings)obj);
        }

        /// <summary>
        /// This must cover the same properties as Equals so equal instances hash alike. Every
        /// property is settable, so the hash changes after any change. An instance must not be
        /// modified while it is a key in a dictionary or hash set.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply by 397 wrap on overflow instead of throwing in
            // a checked build.
            unchecked
            {
                var hashCode = IsDatetimeAxis.GetHashCode();
                hashCode = (hashCode * 397) ^ ScrollbarVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ GridLinesVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ OpposedPosition.GetHashCode();
                hashCode = (hashCode * 397) ^ IsInversed.GetHashCode();
                hashCode = (hashCode * 397) ^ Visible.GetHashCode();
                hashCode = (hashCode * 397) ^ Minimum.GetHashCode();
                hashCode = (hashCode * 397) ^ Maximum.GetHashCode();
                hashCode = (hashCode * 397) ^ ZoomPosition.GetHashCode();
                hashCode = (hashCode * 397) ^ ZoomFactor.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumDatetime.GetHashCode();
                hashCode = (hashCode * 397) ^ MaximumDatetime.GetHashCode();
                hashCode = (hashCode * 397) ^ DisplayAsTimeSpan.GetHashCode();
                // The enum is cast to its underlying integer, which serves as its hash.
                hashCode = (hashCode * 397) ^ (int)UnitType;
                return hashCode;
            }
        }
    }
}
