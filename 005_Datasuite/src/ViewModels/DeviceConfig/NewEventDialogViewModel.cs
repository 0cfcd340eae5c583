/*
 * Drives a step-by-step dialog that builds or edits one recording event, wrapped in a
 * ValidatableEvent so that validation errors surface through HasErrors. Threshold values are kept
 * in base units on the event and converted to and from the user's current unit, rounded to a
 * number of decimals set per unit type. The measure and detection intervals are split into
 * separate hours, minutes and seconds fields. Two commands step CurrentSlide forward and back
 * through the slide enum, recording the slide just left in LastSlide. Because many displayed
 * values derive from one event, slide moves and interval edits re-raise every derived property
 * through PropertyChangedAll.
 */
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.EventTrigger;
using MitaTix.Shared.Entities.Units;
using Datasuite.Annotations;
using Datasuite.Properties;
using Datasuite.ViewModels.DeviceConfig.ValidationMessages;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Datasuite.ViewModels.DeviceConfig
{
    public class NewEventDialogViewModel : INotifyPropertyChanged
    {
        private ValidatableEvent newEvent;


        #region Contructor
        /// <summary>
        /// Takes its channels from ChannelInfo.GetChannels() and defaults the trigger to the first
        /// of them, without the DATE filter the other constructors apply, and leaves ChannelInfos
        /// unset.
        /// </summary>
        public NewEventDialogViewModel()
        {
            NewEvent = new ValidatableEvent(new Event()
            {
                EventType = RecordingEvent.ChBiggerThan,
                DetectionInterval = new TimeSpan(0, 1, 0),
                MeasureInterval = new TimeSpan(0, 1, 0),
                PrimaryValue = 0,
                SecondaryValue = 0,
                TriggerChannel = ChannelInfo.GetChannels().FirstOrDefault(),
                MeasurementsForAverage = 1
            }, new EventValidationMessages());

            // Can listen to the ErrorsChanged event to be notified
            // of changes to the validation process, including when
            // errors are added and removed, for the first and last time.
            NewEvent.ErrorsChanged += (s, o) => OnPropertyChanged(nameof(this.HasErrors));
            // Any change reported by the event re-raises both thresholds, since their displayed
            // value also depends on the trigger channel's unit.
            NewEvent.PropertyChanged += (s, o) => NewEventChanged();
            CurrentSlide = NewEventDialogSlides.EventType;
            LastSlide = NewEventDialogSlides.NewDialog;

            // Raised at the end so bindings read the freshly built event and the starting slide.
            PropertyChangedAll();
        }

        /// <summary>
        /// DATE channels are dropped both from ChannelInfos and from the choice of default trigger,
        /// which is the first remaining channel, or null if none remain.
        /// </summary>
        public NewEventDialogViewModel(ICollection<ChannelInfo> channelInfos)
        {
            ChannelInfos = channelInfos.Where(x => x.ChannelType != ChannelType.DATE).ToList();
            NewEvent = new ValidatableEvent(new Event()
            {
                EventType = RecordingEvent.ChBiggerThan,
                DetectionInterval = new TimeSpan(0, 1, 0),
                MeasureInterval = new TimeSpan(0, 1, 0),
                PrimaryValue = 0,
                SecondaryValue = 0,
                TriggerChannel = channelInfos.Where(x => x.ChannelType != ChannelType.DATE).FirstOrDefault(),
                MeasurementsForAverage = 1
            }, new EventValidationMessages());

            // Can listen to the ErrorsChanged event to be notified
            // of changes to the validation process, including when
            // errors are added and removed, for the first and last time.
            NewEvent.ErrorsChanged += (s, o) => OnPropertyChanged(nameof(this.HasErrors));
            NewEvent.PropertyChanged += (s, o) => NewEventChanged();
            CurrentSlide = NewEventDialogSlides.EventType;
            LastSlide = NewEventDialogSlides.NewDialog;

            PropertyChangedAll();

        }

        /// <summary>
        /// Wraps the given event instead of building defaults, so no default trigger or intervals
        /// are chosen; the channel list is filtered as in the previous constructor.
        /// </summary>
        public NewEventDialogViewModel(ICollection<ChannelInfo> channelInfos, Event ev)
        {
            ChannelInfos = channelInfos.Where(x => x.ChannelType != ChannelType.DATE).ToList();
            NewEvent = new ValidatableEvent(ev, new EventValidationMessages());

            // Can listen to the ErrorsChanged event to be notified
            // of changes to the validation process, including when
            // errors are added and removed, for the first and last time.
            NewEvent.ErrorsChanged += (s, o) => OnPropertyChanged(nameof(this.HasErrors));
            NewEvent.PropertyChanged += (s, o) => NewEventChanged();
            CurrentSlide = NewEventDialogSlides.EventType;
            LastSlide = NewEventDialogSlides.NewDialog;
        }
        #endregion


        #region Properties
        /// <summary>
        /// Mirrors the wrapper's validation state; the ErrorsChanged handlers set in each
        /// constructor raise its change notice.
        /// </summary>
        public bool HasErrors => NewEvent.HasErrors;

        public ValidatableEvent NewEvent
        {
            get { return newEvent; }
            set
            {
                // object.Equals handles a null on either side, so assigning the same wrapper again
                // raises nothing.
                if (Equals(newEvent, value))
                    return;
                newEvent = value;
                // Every value read from the event is announced, since all of them change with the
                // wrapper.
                OnPropertyChanged(nameof(this.HasErrors));
                OnPropertyChanged(nameof(this.NewEventPrimaryValue));
                OnPropertyChanged(nameof(this.NewEventSecondaryValue));
                OnPropertyChanged(nameof(this.MeasurementIntervalHours));
                OnPropertyChanged(nameof(this.MeasurementIntervalMinutes));
                OnPropertyChanged(nameof(this.MeasurementIntervalSeconds));
                OnPropertyChanged(nameof(this.DetectionIntervalHours));
                OnPropertyChanged(nameof(this.DetectionIntervalMinutes));
                OnPropertyChanged(nameof(this.DetectionIntervalSeconds));
                OnPropertyChanged(nameof(this.NewEvent));
        }
        }

        /// <summary>
        /// Primary threshold in the user's current unit: the getter converts the stored base value
        /// with UnitInfo.BaseToCurrent for the trigger channel's unit type, then rounds to that
        /// type's decimals setting.
        /// </summary>
        public double NewEventPrimaryValue
        {
            get
            {
                var t = NewEventUnitType();

                // Types with no decimals setting, Unknown included, round to 5 places; with
                // TemperatureDecimals at 1, a converted 21.347 shows as 21.3.
                var nDecimals = t == UnitType.Temperature ? Settings.Default.TemperatureDecimals :
                                t == UnitType.Pressure ? Settings.Default.PressureDecimals :
                                t == UnitType.Conductivity ? Settings.Default.ConductivityDecimals :
                                t == UnitType.Length ? Settings.Default.LengthDecimals :
                                5; 

                return Math.Round(UnitInfo.BaseToCurrent(NewEvent.PrimaryValue, t), nDecimals);
            }
            set
            {
                // Compares against the rounded display value, so entering what is already shown
                // writes nothing; with 21.3 shown, typing 21.3 keeps the unrounded base value.
                if (NewEventPrimaryValue == value)
                    return;

                var t = NewEventUnitType();
                // Converted back to base units before storing, so the event holds the threshold in
                // base units, never in the display unit.
                NewEvent.PrimaryValue = UnitInfo.CurrentToBase(value, t);
                OnPropertyChanged(nameof(this.NewEventPrimaryValue));
            }
        }
        /// <summary>
        /// Same conversion, rounding and early exit as NewEventPrimaryValue, applied to
        /// SecondaryValue.
        /// </summary>
        public double NewEventSecondaryValue
        {
            get
            {
                var t = NewEventUnitType();

                var nDecimals = t == UnitType.Temperature ? Settings.Default.TemperatureDecimals :
                    t == UnitType.Pressure ? Settings.Default.PressureDecimals :
                    t == UnitType.Conductivity ? Settings.Default.ConductivityDecimals :
                    t == UnitType.Length ? Settings.Default.LengthDecimals :
                    5;

                return Math.Round(UnitInfo.BaseToCurrent(NewEvent.SecondaryValue, t), nDecimals);
            }
            set
            {
                if (NewEventSecondaryValue == value)
                    return;

                var t = NewEventUnitType();
                NewEvent.SecondaryValue = UnitInfo.CurrentToBase(value, t);
                OnPropertyChanged(nameof(this.NewEventSecondaryValue));
            }
        }

        /// <summary>
        /// The unit type of the trigger channel picks both the conversion and the rounding for the
        /// thresholds.
        /// </summary>
        private UnitType NewEventUnitType()
        {
            // When no non-DATE channel exists, FirstOrDefault leaves TriggerChannel null; the
            // thresholds then show unconverted, as for a channel of unknown unit.
            var t = NewEvent.TriggerChannel?.UnitType ?? UnitType.Unknown;
            return t;
        }

        private NewEventDialogSlides currentSlide;
        public NewEventDialogSlides CurrentSlide
        {
            get { return currentSlide; }
            // Set only by the constructors and the two commands.
            private set
            {
                if (currentSlide == value)
                    return;

                currentSlide = value;
                // Both commands build a new RelayCommand on every read, and they are re-announced
                // with each slide change so bindings read them again.
                OnPropertyChanged(nameof(this.NextCommand));
                OnPropertyChanged(nameof(this.PreviousCommand));
                OnPropertyChanged(nameof(this.IsLastSlide));
                OnPropertyChanged(nameof(this.IsFirstSlide));
                OnPropertyChanged(nameof(this.CurrentSlide));
            }

        }

        /// <summary>
        /// Holds the slide that was current before the most recent move; starts as NewDialog before
        /// any move.
        /// </summary>
        private NewEventDialogSlides lastSlide;
        public NewEventDialogSlides LastSlide
        {
            get { return lastSlide; }
            private set
            {
                if (lastSlide == value)
                    return;

                lastSlide = value;
                OnPropertyChanged(nameof(this.LastSlide));
            }
        }

        /// <summary>
        /// Steps to the next slide by integer arithmetic on the enum, so the slide order is the
        /// enum's numeric order; IsFirstSlide and IsLastSlide report the ends of that range.
        /// </summary>
        public ICommand NextCommand =>
            new RelayCommand(() =>
            {
                // LastSlide is set before CurrentSlide changes, so it keeps the slide being left.
                LastSlide = CurrentSlide;
                CurrentSlide = CurrentSlide + 1;

                PropertyChangedAll();
            });

        /// <summary>
        /// Mirror of NextCommand, one enum value back.
        /// </summary>
        public ICommand PreviousCommand =>
            new RelayCommand(() =>
            {
                LastSlide = CurrentSlide;
                CurrentSlide = CurrentSlide - 1;

                PropertyChangedAll();
            });

        public bool IsLastSlide => CurrentSlide == NewEventDialogSlides.EventDetails;

        public bool IsFirstSlide => CurrentSlide == NewEventDialogSlides.EventType;

        /// <summary>
        /// Channels offered as triggers, with DATE channels removed.
        /// </summary>
        public ICollection<ChannelInfo> ChannelInfos { get; }

        /// <summary>
        /// The interval is edited in three parts; each setter rebuilds the TimeSpan from the other
        /// two current parts plus the new one, with the days argument fixed at 0, so only hours,
        /// minutes and seconds carry over.
        /// </summary>
        public int MeasurementIntervalHours
        {
            get { return NewEvent.MeasureInterval.Hours; }
            set
            {
                if (MeasurementIntervalHours == value)
                    return;

                // TimeSpan normalizes overflow: from 0:01:00, setting minutes to 75 builds
                // 1:15:00, after which Hours reads 1 and Minutes 15.
                NewEvent.MeasureInterval = new TimeSpan(0, value, NewEvent.MeasureInterval.Minutes, NewEvent.MeasureInterval.Seconds);
                // All parts are re-announced because one edit can change the others through that
                // normalization.
                PropertyChangedAll();
                OnPropertyChanged(nameof(this.MeasurementIntervalHours));
            }
        }

        public int MeasurementIntervalMinutes
        {
            get { return NewEvent.MeasureInterval.Minutes; }
            set
            {
                if (MeasurementIntervalMinutes == value)
                    return;

                NewEvent.MeasureInterval = new TimeSpan(0, NewEvent.MeasureInterval.Hours, value, NewEvent.MeasureInterval.Seconds);
                PropertyChangedAll();
                OnPropertyChanged(nameof(this.MeasurementIntervalMinutes));
            }
        }

        public int MeasurementIntervalSeconds
        {
            get { return NewEvent.MeasureInterval.Seconds; }
            set
            {
                if (MeasurementIntervalSeconds == value)
                    return;

                NewEvent.MeasureInterval = new TimeSpan(0, NewEvent.MeasureInterval.Hours, NewEvent.MeasureInterval.Minutes, value);
                PropertyChangedAll();
                OnPropertyChanged(nameof(this.MeasurementIntervalSeconds));
            }
        }

        /// <summary>
        /// Detection interval, split the same way as the measurement interval, with the same
        /// rebuild, normalization and notifications.
        /// </summary>
        public int DetectionIntervalHours
        {
            get { return NewEvent.DetectionInterval.Hours; }
            set
            {
                if (DetectionIntervalHours == value)
                    return;

                NewEvent.DetectionInterval = new TimeSpan(0, value, NewEvent.DetectionInterval.Minutes, NewEvent.DetectionInterval.Seconds);
                PropertyChangedAll();
                OnPropertyChanged(nameof(this.DetectionIntervalHours));
            }
        }

        public int DetectionIntervalMinutes
        {
            get { return NewEvent.DetectionInterval.Minutes; }
            set
            {
                if (DetectionIntervalMinutes == value)
                    return;

                NewEvent.DetectionInterval = new TimeSpan(0, NewEvent.DetectionInterval.Hours, value, NewEvent.DetectionInterval.Seconds);
                PropertyChangedAll();
                OnPropertyChanged(nameof(this.DetectionIntervalMinutes));
            }
        }

        public int DetectionIntervalSeconds
        {
            get { return NewEvent.DetectionInterval.Seconds; }
            set
            {
                if (DetectionIntervalSeconds == value)
                    return;

                NewEvent.DetectionInterval = new TimeSpan(0, NewEvent.DetectionInterval.Hours, NewEvent.DetectionInterval.Minutes, value);
                PropertyChangedAll();
                OnPropertyChanged(nameof(this.DetectionIntervalSeconds));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handler for the wrapped event's PropertyChanged; it refreshes only the two converted
        /// thresholds.
        /// </summary>
        void NewEventChanged()
        {
            OnPropertyChanged(nameof(this.NewEventSecondaryValue));
            OnPropertyChanged(nameof(this.NewEventPrimaryValue));
        }

        /// <summary>
        /// Announces every bindable value derived from the event or the slides; it leaves out
        /// ChannelInfos, HasErrors and the commands.
        /// </summary>
        void PropertyChangedAll()
        {
            OnPropertyChanged(nameof(this.NewEvent));
            OnPropertyChanged(nameof(this.CurrentSlide));
            OnPropertyChanged(nameof(this.LastSlide));
            OnPropertyChanged(nameof(this.IsLastSlide));
            OnPropertyChanged(nameof(this.IsFirstSlide));
            OnPropertyChanged(nameof(this.MeasurementIntervalHours));
            OnPropertyChanged(nameof(this.MeasurementIntervalMinutes));
            OnPropertyChanged(nameof(this.MeasurementIntervalSeconds));
            OnPropertyChanged(nameof(this.DetectionIntervalHours));
            OnPropertyChanged(nameof(this.DetectionIntervalMinutes));
            OnPropertyChanged(nameof(this.DetectionIntervalSeconds));
            OnPropertyChanged(nameof(this.NewEventSecondaryValue));
            OnPropertyChanged(nameof(this.NewEventPrimaryValue));
        }
        #endregion


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the handler is null and nothing is raised; every caller here passes
        /// an explicit name, so CallerMemberName is not relied on.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
