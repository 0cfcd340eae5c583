/*
 * Edits which recording event a device uses. ReadAttributesFromDevice reads the device's event and
 * rebuilds RecordingEvents, which starts with an empty NoRecording entry and gains the device
 * event only when that event is active. It then points SelectedEvent at the device event or at the
 * empty entry. AddEvent and the RecordingEventsWithoutEmptyEvents setter grow the list, with
 * DoesEventExist filtering out repeats. Every change raises notifications for all derived
 * properties, and SaveChangedAttributesToDevice writes SelectedEvent back. RecordingEvents only
 * exists after a read, so AddEvent, AddEvents, RemoveEvent and ResetAttributes all depend on a
 * read having run first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.EventTrigger;
using Microsoft.Extensions.Logging;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    public class EventRecordingConfigModel : ConfigModel
    {
        private readonly IEventRecordingConfiguration _eventRecording;
        /// <summary>
        /// Used only by the RecordingEventsWithoutEmptyEvents setter to rebind each incoming
        /// event's trigger channel to this device's channel of the same type.
        /// </summary>
        private readonly IChannelNameService _channelNameService;

        /// <summary>
        /// Event read at the last device read; IsEventActive, IsDirty, HasIntervalEventConflict and
        /// ResetAttributes all compare against it.
        /// </summary>
        private Event _deviceEvent;
        private Event _selectedEvent;

        public EventRecordingConfigModel(ILogger logger, IEventRecordingConfiguration eventRecording, IChannelNameService channelNameService)
            : base(logger)
        {
            _eventRecording = eventRecording;
            _channelNameService = channelNameService;
        }

        public EventRecordingConfigModel(ILogger logger, IDevice device, IEventRecordingConfiguration eventRecording, IChannelNameService channelNameService)
            : base(logger, device)
        {
            _eventRecording = eventRecording;
            _channelNameService = channelNameService;
        }

        public ObservableCollection<Event> RecordingEvents { get; set; }

        public ObservableCollection<Event> RecordingEventsWithoutEmptyEvents
        {
            get {
                // Builds a new filtered collection on every get, so edits to the returned
                // collection never reach RecordingEvents; for example [empty, Absolute] yields
                // [Absolute].
                return RecordingEvents != null ?
                    new ObservableCollection<Event>(RecordingEvents.Where(x => x.EventType != RecordingEvent.NoRecording)) :
                    new ObservableCollection<Event>();
            }

            set {
                // The setter merges rather than replaces: each event is rebound and passed to
                // AddEvent, which skips duplicates; every TriggerChannel must be non-null because
                // its ChannelType is read.
                foreach (var recordingEvent in value) {
                    recordingEvent.TriggerChannel = _channelNameService.GetChannelWithName(Device, recordingEvent.TriggerChannel.ChannelType);
                    AddEvent(recordingEvent);
                }
            }
        }

        public Event SelectedEvent
        {
            get { return _selectedEvent; }
            set
            {
                _selectedEvent = value;
                PropertyChangedAllAttributes();
            }
        }

        public Event ActiveDeviceEvent => _deviceEvent;

        /// <summary>
        /// Interval counts as not active here, so an interval-recording device shows the empty
        /// entry as its selection.
        /// </summary>
        public bool IsEventActive => _deviceEvent?.EventType != RecordingEvent.NoRecording && _deviceEvent?.EventType != RecordingEvent.Interval;

        /// <summary>
        /// True when the device records by interval and the user has picked any real event.
        /// </summary>
        public bool HasIntervalEventConflict => _deviceEvent?.EventType == RecordingEvent.Interval && SelectedEvent.EventType != RecordingEvent.NoRecording;

        /// <summary>
        /// Example: the device has NoRecording and the user keeps the empty entry; these are
        /// different objects, but both are NoRecording, so the second clause is false and the model
        /// is not dirty.
        /// </summary>
        public override bool IsDirty => HasLoaded && _deviceEvent != SelectedEvent &&
            (_deviceEvent.EventType != RecordingEvent.NoRecording || SelectedEvent.EventType != RecordingEvent.NoRecording) &&
            _deviceEvent.EventType != RecordingEvent.Interval; //IsDirty ignored for Interval event type because if there is a primary or secondary interval active, the interval event is also active on the logger. If the user switches from Interval to an other event, no events are changed in the logger, and it would falsely display the dirty flag. 

        public void AddEvent(Event ev)
        {
            // NoRecording and Interval events are never added, because DoesEventExist reports them
            // as already present.
            if (DoesEventExist(ev))
                return;

            RecordingEvents.Add(ev);
            PropertyChangedAllAttributes();
        }

        /// <summary>
        /// Adds every event without the DoesEventExist check and raises the notifications once at
        /// the end.
        /// </summary>
        public void AddEvents(System.Collections.Generic.IEnumerable<Event> events)
        {
            foreach (var recordingEvent in events)
                RecordingEvents.Add(recordingEvent);

            PropertyChangedAllAttributes();
        }

        public void RemoveEvent(Event ev)
        {
            // SelectedEvent is left as it is, even when it is the event being removed.
            RecordingEvents.Remove(ev);
            PropertyChangedAllAttributes();
        }

        protected override void ReadAttributesFromDevice()
        {
            var emptyEvent = new Event() { EventType = RecordingEvent.NoRecording };
            // Recreated on every read, so events added earlier are dropped; the empty entry is
            // always the first item.
            RecordingEvents = new ObservableCollection<Event>() { emptyEvent };

            _deviceEvent = _eventRecording.ReadEvent(Device);
            if (IsEventActive) {
                RecordingEvents.Add(_deviceEvent);
                SelectedEvent = _deviceEvent;
            }
            else {
                SelectedEvent = emptyEvent;
            }
        }

        protected override void SaveChangedAttributesToDevice()
        {
            // May write the empty NoRecording entry when the user has chosen no event.
            _eventRecording.WriteEvent(Device, _selectedEvent);
        }

        protected override void Validate() { }

        protected override void ResetAttributes()
        {
            if (IsEventActive) {
                SelectedEvent = _deviceEvent;
            }
            else {
                // Finds the empty entry created at read; returns null if that entry has been
                // removed from the list.
                SelectedEvent = RecordingEvents.FirstOrDefault(x => x.EventType == RecordingEvent.NoRecording);
            }

            PropertyChangedAllAttributes();
        }

        /// <summary>
        /// Raises every property at once, because the derived properties depend on both the list
        /// and the selection.
        /// </summary>
        protected override void PropertyChangedAllAttributes()
        {
            OnPropertyChanged("RecordingEvents");
            OnPropertyChanged("RecordingEventsWithoutEmptyEvents");
            OnPropertyChanged("SelectedEvent");
            OnPropertyChanged("IsEventActive");
            OnPropertyChanged("HasIntervalEventConflict");
            OnPropertyChanged("ActiveDeviceEvent");
            OnPropertyChanged("IsDirty");
        }

        /// <summary>
        /// Returning true means "do not add"; numeric values count as equal within 0.001, so 1.0
        /// and 1.0005 match.
        /// </summary>
        private bool DoesEventExist(Event ev)
        {
            switch (ev.EventType)
            {
                case RecordingEvent.NoRecording:
                case RecordingEvent.Interval:
                    return true;
                case RecordingEvent.Absolute:
                    return RecordingEvents.Any(
                        x => x.EventType == ev.EventType &&
                             x.DetectionInterval == ev.DetectionInterval &&
                             x.MeasureInterval == ev.MeasureInterval &&
                             x.MeasurementsForAverage == ev.MeasurementsForAverage &&
                             Math.Abs(x.PrimaryValue - ev.PrimaryValue) < 0.001 &&
                             Math.Abs(x.SecondaryValue - ev.SecondaryValue) < 0.001 &&
                             x.TriggerChannel == ev.TriggerChannel);
                // These types compare without SecondaryValue, so two events that differ only there
                // count as duplicates.
                case RecordingEvent.Wet:
                case RecordingEvent.Low:
                case RecordingEvent.ChBiggerThan:
                    return RecordingEvents.Any(
                        x => x.EventType == ev.EventType &&
                             x.DetectionInterval == ev.DetectionInterval &&
                             x.MeasureInterval == ev.MeasureInterval &&
                             x.MeasurementsForAverage == ev.MeasurementsForAverage &&
                             Math.Abs(x.PrimaryValue - ev.PrimaryValue) < 0.001 &&
                             x.TriggerChannel == ev.TriggerChannel);
                default:
                    return RecordingEvents.Any(
                        x => x.EventType == ev.EventType &&
                             x.DetectionInterval == ev.DetectionInterval &&
                             x.MeasureInterval == ev.MeasureInterval &&
                             x.MeasurementsForAverage == ev.MeasurementsForAverage &&
                             Math.Abs(x.PrimaryValue - ev.PrimaryValue) < 0.001 &&
                             Math.Abs(x.SecondaryValue - ev.SecondaryValue) < 0.001 &&
                             x.TriggerChannel == ev.TriggerChannel);
            }
        }
    }
}
