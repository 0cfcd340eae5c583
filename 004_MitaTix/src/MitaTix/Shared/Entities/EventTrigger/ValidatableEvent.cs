/*
 * Wraps an Event so that every edit goes through one path: each property setter writes straight
 * into the wrapped Event, raises PropertyChanged and then re-runs the whole validation. Errors are
 * kept per property in the inherited ValidationErrors, and RaiseErrorsChanged announces them. Only
 * DetectionInterval, MeasureInterval and MeasurementsForAverage receive error lists. The other
 * properties still trigger a full check, because the average count is judged against the measure
 * interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.ClassTypes;
using MitaTix.Shared.Entities.Validation;

namespace MitaTix.Shared.Entities.EventTrigger
{
    /// <summary>
    /// Edits an <see cref="Event"/> and checks it on every change: both intervals more than zero
    /// and shorter than 18 h 12 min 16 s (65536 s, the longest the device stores), 1 to 255
    /// measurements for the average, and no more of them than the measure interval has seconds.
    /// </summary>
    public class ValidatableEvent : ValidationBase, INotifyPropertyChanged
    {
        /// <summary>
        /// The comparisons below are strict, so 65535 s is the longest interval that passes.
        /// </summary>
        private static readonly TimeSpan LongestInterval = TimeSpan.FromSeconds(65536);

        /// <summary>
        /// Each failed check adds one of these caller-supplied texts, so the wording is set outside
        /// this class.
        /// </summary>
        private readonly IEventValidationMessages _messages;

        public ValidatableEvent(Event ev, IEventValidationMessages messages)
        {
            Event = ev;
            _messages = messages;
            // Validating once here means an Event that arrives with zero intervals already shows
            // its errors before the first edit.
            ValidateAttributes();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The event being edited.</summary>
        public Event Event { get; }

        public RecordingEvent EventType
        {
            get => Event.EventType;
            set => Set(() => Event.EventType = value, nameof(EventType));
        }

        public ChannelInfo TriggerChannel
        {
            get => Event.TriggerChannel;
            set => Set(() => Event.TriggerChannel = value, nameof(TriggerChannel));
        }

        public TimeSpan DetectionInterval
        {
            get => Event.DetectionInterval;
            set => Set(() => Event.DetectionInterval = value, nameof(DetectionInterval));
        }

        public TimeSpan MeasureInterval
        {
            get => Event.MeasureInterval;
            set => Set(() => Event.MeasureInterval = value, nameof(MeasureInterval));
        }

        public int MeasurementsForAverage
        {
            get => Event.MeasurementsForAverage;
            set => Set(() => Event.MeasurementsForAverage = value, nameof(MeasurementsForAverage));
        }

        public double PrimaryValue
        {
            get => Event.PrimaryValue;
            set => Set(() => Event.PrimaryValue = value, nameof(PrimaryValue));
        }

        public double SecondaryValue
        {
            get => Event.SecondaryValue;
            set => Set(() => Event.SecondaryValue = value, nameof(SecondaryValue));
        }

        /// <summary>
        /// The value is assigned first so that ValidateAttributes reads the new value through the
        /// getters. There is no equality check, so setting the same value again still raises
        /// PropertyChanged and revalidates.
        /// </summary>
        private void Set(Action assign, string propertyName)
        {
            assign();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ValidateAttributes();
        }

        protected override void ValidateAttributes()
        {
            // The lists are rebuilt from scratch on every call, so an error that has been
            // corrected disappears instead of lingering.
            var detection = new List<string>();
            if (DetectionInterval <= TimeSpan.Zero) detection.Add(_messages.DetectionIntervalMustBeBiggerThanZero);
            if (DetectionInterval >= LongestInterval) detection.Add(_messages.DetectionIntervalMustBeShorterThan);

            var measure = new List<string>();
            if (MeasureInterval <= TimeSpan.Zero) measure.Add(_messages.MeasureIntervalMustBeBiggerThanZero);
            if (MeasureInterval >= LongestInterval) measure.Add(_messages.MeasureIntervalMustBeShorterThan);

            var average = new List<string>();
            if (MeasurementsForAverage < 1 || MeasurementsForAverage > 255) average.Add(_messages.MeasurementsForAverageBetween1And255);
            // For example, a 10 s measure interval with 20 measurements fails, while 10 with 10
            // passes. A zero interval makes any positive count fail here as well as in the measure
            // check.
            if (MeasurementsForAverage > MeasureInterval.TotalSeconds) average.Add(_messages.MeasurementsForAverageMustBeSmallerThanInterval);

            // All three lists are stored even when empty, which replaces the old errors and fires
            // ErrorsChanged for each field every time.
            Store(nameof(DetectionInterval), detection);
            Store(nameof(MeasureInterval), measure);
            Store(nameof(MeasurementsForAverage), average);
        }

        private void Store(string propertyName, List<string> errors)
        {
            ValidationErrors[propertyName] = errors;
            RaiseErrorsChanged(propertyName);
        }
    }
}
