/*
 * Holds the chart-wide display options and one AxisSettings for each measured quantity, and raises
 * PropertyChanged when a member is set to a value unequal to the current one. The parameterless
 * constructor fills every member through LoadStandardValues, so the setters fire during
 * construction, before any handler can be attached. The axis properties compare by value through
 * AxisSettings.Equals, so assigning a new axis object with identical settings keeps the old
 * instance and raises nothing. Equals and GetHashCode cover every property, including each nested
 * axis.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Datasuite.Annotations;
using MitaTix.Shared.Entities.Units;

namespace Datasuite.Models.ChartSettings
{
    /// <summary>
    /// Needed settings for the whole chart.
    /// </summary>
    public class ChartSettings : IEquatable<ChartSettings>, INotifyPropertyChanged
    {
        private bool _verticalStriplines;
        private bool _horizontalStriplines;
        private bool _combinedLegend;
        private bool _rangeNavigatorVisible;
        private bool _trackballLineVisible;
        private bool _trackballTooltipDateTimeAxis;
        private LabelMode _trackballTooltipValues;
        /// <summary>
        /// Each axis field holds a reference that only its property setter replaces. Changes made
        /// inside an existing AxisSettings raise that object's own PropertyChanged, not this
        /// class's, because this class never subscribes to its axes.
        /// </summary>
        private AxisSettings _pressureAxis;
        private AxisSettings _temperatureAxis;
        private AxisSettings _lengthAxis;
        private AxisSettings _conductivityAxis;
        private AxisSettings _voltageAxis;
        private AxisSettings _flowAxis;
        private AxisSettings _forceAxis;
        private AxisSettings _volumeAxis;
        private AxisSettings _timeAxis;

        /// <summary>
        /// No parameters are taken; every value comes from LoadStandardValues. A handler can only
        /// be attached after construction, so the notifications raised here reach no one.
        /// </summary>
        public ChartSettings()
        {
            LoadStandardValues();
        }

        private void LoadStandardValues()
        {
            VerticalStriplines = true;
            HorizontalStriplines = true;
            CombinedLegend = false;
            RangeNavigatorVisible = true;
            TrackballLineVisible = true;
            TrackballTooltipDateTimeAxis = true;
            TrackballTooltipValues = LabelMode.Float;
            // The AxisSettings arguments are opposedPosition, isDatetimeAxis, gridLines and
            // unitType. Pressure sits on the normal side with grid lines. The seven quantities
            // from temperature to volume sit on the opposed side without grid lines. The time axis
            // is the only datetime axis, and it has grid lines and UnitType.Unknown.
            PressureAxis = new AxisSettings(false, false, true, UnitType.Pressure);
            TemperatureAxis = new AxisSettings(true, false, false, UnitType.Temperature);
            LengthAxis = new AxisSettings(true, false, false, UnitType.Length);
            ConductivityAxis = new AxisSettings(true, false, false, UnitType.Conductivity);
            VoltageAxis = new AxisSettings(true, false, false, UnitType.Voltage);
            FlowAxis = new AxisSettings(true, false, false, UnitType.Flow);
            ForceAxis = new AxisSettings(true, false, false, UnitType.Force);
            VolumeAxis = new AxisSettings(true, false, false, UnitType.Volume);
            TimeAxis = new AxisSettings(false, true, true, UnitType.Unknown);
        }

        public bool VerticalStriplines
        {
            get { return _verticalStriplines; }
            set
            {
                if (_verticalStriplines == value)
                {
                    return;
                }

                _verticalStriplines = value;
                OnPropertyChanged();
            }
        }

        public bool HorizontalStriplines
        {
            get { return _horizontalStriplines; }
            set
            {
                if (_horizontalStriplines == value)
                {
                    return;
                }

                _horizontalStriplines = value;
                OnPropertyChanged();
            }
        }

        public bool CombinedLegend
        {
            get { return _combinedLegend; }
            set
            {
                if (_combinedLegend == value)
                {
                    return;
                }

                _combinedLegend = value;
                OnPropertyChanged();
            }
        }

        public bool RangeNavigatorVisible
        {
            get { return _rangeNavigatorVisible; }
            set
            {
                if (_rangeNavigatorVisible == value)
                {
                    return;
                }

                _rangeNavigatorVisible = value;
                OnPropertyChanged();
            }
        }

        public bool TrackballLineVisible
        {
            get { return _trackballLineVisible; }
            set
            {
                if (_trackballLineVisible == value)
                {
                    return;
                }

                _trackballLineVisible = value;
                OnPropertyChanged();
            }
        }

        public bool TrackballTooltipDateTimeAxis
        {
            get { return _trackballTooltipDateTimeAxis; }
            set
            {
                if (_trackballTooltipDateTimeAxis == value)
                {
                    return;
                }

                _trackballTooltipDateTimeAxis = value;
                OnPropertyChanged();
            }
        }

        public LabelMode TrackballTooltipValues
        {
            get { return _trackballTooltipValues; }
            set
            {
                if (_trackballTooltipValues == value)
                {
                    return;
                }

                _trackballTooltipValues = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings PressureAxis
        {
            get { return _pressureAxis; }
            set
            {
                // With two arguments this is the static object.Equals. It returns true for the
                // same reference or two nulls, false when exactly one side is null, and otherwise
                // calls the AxisSettings override, which compares values. For example, setting
                // PressureAxis to new AxisSettings(false, false, true, UnitType.Pressure) right
                // after construction keeps the original object and raises no event. The same check
                // is used by every axis setter below.
                if (Equals(_pressureAxis, value))
                {
                    return;
                }

                _pressureAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings TemperatureAxis
        {
            get { return _temperatureAxis; }
            set
            {
                if (Equals(_temperatureAxis, value))
                {
                    return;
                }

                _temperatureAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings LengthAxis
        {
            get { return _lengthAxis; }
            set
            {
                if (Equals(_lengthAxis, value))
                {
                    return;
                }

                _lengthAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings ConductivityAxis
        {
            get { return _conductivityAxis; }
            set
            {
                if (Equals(_conductivityAxis, value))
                {
                    return;
                }

                _conductivityAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings VoltageAxis
        {
            get { return _voltageAxis; }
            set
            {
                if (Equals(_voltageAxis, value))
                {
                    return;
                }

                _voltageAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings FlowAxis
        {
            get { return _flowAxis; }
            set
            {
                if (Equals(_flowAxis, value))
                {
                    return;
                }

                _flowAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings ForceAxis
        {
            get { return _forceAxis; }
            set
            {
                if (Equals(_forceAxis, value))
                {
                    return;
                }

                _forceAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings VolumeAxis
        {
            get { return _volumeAxis; }
            set
            {
                if (Equals(_volumeAxis, value))
                {
                    return;
                }

                _volumeAxis = value;
                OnPropertyChanged();
            }
        }

        public AxisSettings TimeAxis
        {
            get { return _timeAxis; }
            set
            {
                if (Equals(_timeAxis, value))
                {
                    return;
                }

                _timeAxis = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The scalar settings are compared first, then each axis through the static object.Equals.
        /// Two null axes therefore count as equal, while a null axis never equals a set one. The
        /// order in which the axes are listed has no effect on the result.
        /// </summary>
        public bool Equals(ChartSettings other)
        {
            if ((object)other == null)
            {
                return false; // Nothing can be equal to null.
            }

            // Are instances same?
            return ReferenceEquals(this, other) || (VerticalStriplines == other.VerticalStriplines && HorizontalStriplines == other.HorizontalStriplines &&
                CombinedLegend == other.CombinedLegend && RangeNavigatorVisible == other.RangeNavigatorVisible && TrackballLineVisible == other.TrackballLineVisible &&
                TrackballTooltipDateTimeAxis == other.TrackballTooltipDateTimeAxis && TrackballTooltipValues == other.TrackballTooltipValues &&
                Equals(PressureAxis, other.PressureAxis) && Equals(TemperatureAxis, other.TemperatureAxis) && Equals(LengthAxis, other.LengthAxis) &&
                Equals(ConductivityAxis, other.ConductivityAxis) && Equals(FlowAxis, other.FlowAxis) && Equals(VoltageAxis, other.VoltageAxis) &&
                Equals(ForceAxis, other.ForceAxis) && Equals(VolumeAxis, other.VolumeAxis) && Equals(TimeAxis, other.TimeAxis));
        }

        /// <summary>
        /// The exact type check means an instance of a derived type never equals a ChartSettings,
        /// even with the same values. This keeps the comparison symmetric before the cast to
        /// ChartSettings.
        /// </summary>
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

            if (obj.GetType() != GetType())
            {
                return false; // If cast is invalid to ChartSettings, can't be equal.
            }

            return Equals((ChartSettings)obj);
        }

        /// <summary>
        /// Each member is folded in by multiplying by 397 and XOR-ing, and unchecked lets the
        /// multiplication wrap instead of throwing. For the defaults, VerticalStriplines true gives
        /// 1, HorizontalStriplines true gives 1 * 397 ^ 1 = 396, and the next step starts from 396
        /// * 397. A null axis contributes 0. The hash uses the same members as Equals, so equal
        /// objects hash alike, but it changes whenever any setting or nested axis value changes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = VerticalStriplines.GetHashCode();
                hashCode = (hashCode * 397) ^ HorizontalStriplines.GetHashCode();
                hashCode = (hashCode * 397) ^ CombinedLegend.GetHashCode();
                hashCode = (hashCode * 397) ^ RangeNavigatorVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ TrackballLineVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ TrackballTooltipDateTimeAxis.GetHashCode();
                // The enum is folded in through its underlying integer value.
                hashCode = (hashCode * 397) ^ (int)TrackballTooltipValues;
                hashCode = (hashCode * 397) ^ (PressureAxis != null ? PressureAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TemperatureAxis != null ? TemperatureAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LengthAxis != null ? LengthAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ConductivityAxis != null ? ConductivityAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VoltageAxis != null ? VoltageAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FlowAxis != null ? FlowAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ForceAxis != null ? ForceAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VolumeAxis != null ? VolumeAxis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TimeAxis != null ? TimeAxis.GetHashCode() : 0);
                return hashCode;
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
