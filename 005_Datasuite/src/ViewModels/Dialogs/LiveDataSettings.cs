/*
 * Holds a live-data measure interval and its unit, and checks that together they span from 100
 * milliseconds to 24 hours. Each setter that stores a new value raises PropertyChanged and then
 * starts validation. ValidateAttributes turns the pair into a TimeSpan through GetTimeSpan and
 * stores the messages only under the MeasureInterval key, even when the unit caused them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Datasuite.Annotations;
using Datasuite.Models;
using Datasuite.Properties;
using MitaTix.Shared.Entities.ClassTypes;
using MitaTix.Shared.Entities.Validation;

namespace Datasuite.ViewModels.Dialogs
{
    public class LiveDataSettings : ValidationBase, INotifyPropertyChanged
    {
        private string _measureIntervalUnit;
        private int _measureInterval;

        public LiveDataSettings()
        {
        }

        public int MeasureInterval
        {
            get { return _measureInterval; }
            set
            {
                // An unchanged value returns early, so no notification is raised and no validation
                // pass starts.
                if (_measureInterval == value)
                    return;

                _measureInterval = value;

                OnPropertyChanged($"MeasureInterval");
            }
        }

        public string MeasureIntervalUnit
        {
            get { return _measureIntervalUnit; }
            set
            {
                // Ordinal comparison counts a change of letter case as a new unit, and GetTimeSpan
                // also matches units case-sensitively.
                if (string.Equals(_measureIntervalUnit, value, StringComparison.Ordinal))
                    return;

                _measureIntervalUnit = value;

                OnPropertyChanged($"MeasureIntervalUnit");
            }
        }

        /// <summary>
        /// Places MeasureInterval in the field of the named unit, so 90 with "minutes" gives 1 hour
        /// 30 minutes.
        /// </summary>
        private TimeSpan GetTimeSpan()
        {
            switch (MeasureIntervalUnit)
            {
                case "days":
                    return new TimeSpan(MeasureInterval, 0, 0, 0);
                case "hours":
                    return new TimeSpan(0, MeasureInterval, 0, 0);
                case "minutes":
                    return new TimeSpan(0, 0, MeasureInterval, 0);
                case "seconds":
                    return new TimeSpan(0, 0, 0, MeasureInterval);
                case "milliseconds":
                    return new TimeSpan(0, 0, 0, 0, MeasureInterval);
                // A null or unknown unit gives a zero span, which then fails the 100 millisecond
                // minimum.
                default:
                    return new TimeSpan();
            }
        }

        protected override void ValidateAttributes()
        {
            // An existing list for the key is cleared and reused, otherwise a new one is made;
            // either way it is stored back below.
            if (!ValidationErrors.TryGetValue(nameof(MeasureInterval), out List<string> measureIntervalErrors))
            {
                measureIntervalErrors = new List<string>();
            }
            else
            {
                measureIntervalErrors.Clear();
            }

            TimeSpan timespan = GetTimeSpan();
            // Both bounds are inclusive: exactly 100 ms or exactly 24 hours passes, while 50
            // milliseconds or 25 hours each adds one message.
            if (timespan.CompareTo(new TimeSpan(0, 0, 0, 0, 100)) < 0)
            {
                measureIntervalErrors.Add(Resources.Validation_IntervalMustBe100Milliseconds);
            }
            if (timespan.CompareTo(new TimeSpan(24, 0, 0)) > 0)
            {
                measureIntervalErrors.Add(Resources.Validation_IntervalMustBeShorter24Hours);
            }

            ValidationErrors[nameof(MeasureInterval)] = measureIntervalErrors;
            RaiseErrorsChanged(nameof(MeasureInterval));
        }

        #region PropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.

        /// <summary>
        ///     Calls after value of live setting has been changed. Validates automatically.
        /// </summary>
        /// <param name="propertyName"></param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Validation follows every accepted change, so changing only the unit rechecks the
            // interval too.
            ValidateAsync();
        }
    }
}
