/*
 * Lets the user list, add, edit and delete the events of an EventRecordingConfigModel, with each
 * change going through a DialogHost dialog whose closing handler applies the result to the model.
 * The delete and edit paths store the target event in _eventInEdit so that the closing handler
 * knows which event to remove. AfterModelLoaded must run after InitializeModel. It builds the
 * channel list the dialogs offer and forwards model changes as property notifications. It also
 * sets up a StateTracker that persists RecordingEventsWithoutEmptyEvents whenever the model raises
 * PropertyChanged.
 */
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Services.NotificationService;
using Datasuite.Views;
using Datasuite.Views.DeviceConfig;
using Datasuite.Views.Navigation;
using Force.DeepCloner;
using Exceptionless;
using GalaSoft.MvvmLight.CommandWpf;
using Jot;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.EventTrigger;
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Datasuite.ViewModels.DeviceConfig
{
    /// <summary>
    /// View model for the <see cref="EventRecordingConfiguration"/> view.
    /// </summary>
    public class EventRecordingConfigurationViewModel : ConfigBaseViewModel
    {

        private readonly IEventRecordingConfiguration _eventRecording;

        private readonly IChannelProvider _channelProvider;

        private readonly IChannelNameService _channelNameService;
        /// <summary>
        /// Named channels that the device reports as available. This is null until AfterModelLoaded
        /// fills it, and it is passed as-is to every add or edit dialog.
        /// </summary>
        private ICollection<ChannelInfo> _channelInfos;

        private readonly StateTracker _stateTracker;
        /// <summary>
        /// Event targeted by the open delete or edit dialog. It is set when the dialog opens and
        /// cleared only when a closing handler applies a confirmed result, so a cancelled dialog
        /// leaves the old value behind.
        /// </summary>
        private Event _eventInEdit;

        /// <inheritdoc />
        public EventRecordingConfigurationViewModel(IViewNavigationService navigationService, INotificationService notificationService, IEventRecordingConfiguration eventRecording, IChannelProvider channelProvider, IChannelNameService channelNameService) : base(navigationService, notificationService)
        {
            _eventRecording = eventRecording;
            _channelProvider = channelProvider;
            _channelNameService = channelNameService;
            _stateTracker = new StateTracker();
        }

        /// <summary>
        /// Add a new event.
        /// </summary>
        public ICommand AddNewEvent
        {
            // Each read builds a new RelayCommand around the handler; no command instance is
            // cached.
            get { return new RelayCommand(AddEvent); }
        }

        /// <summary>
        /// Delete a specific event.
        /// </summary>
        public ICommand DeleteEventCommand
        {
            get { return new RelayCommand<Event>(DeleteEvent); }
        }

        /// <summary>
        /// Edit a specific event.
        /// </summary>
        public ICommand EditEventCommand
        {
            get { return new RelayCommand<Event>(EditEvent); }
        }

        /// <summary>
        /// The currently selected event (bound to the radio buttons).
        /// </summary>
        public Event SelectedEvent
        {
            get { return ((EventRecordingConfigModel)ConfigModel)?.SelectedEvent; }
            set
            {
                // Setting null does not clear the selection: it falls back to the first recording
                // event, or to null if there are none. With no model nothing is stored, but the
                // change is still announced.
                if (Equals(SelectedEvent, value))
                    return;
                if (value != null && ConfigModel != null)
                {
                    ((EventRecordingConfigModel)ConfigModel).SelectedEvent = value;
                }
                else if (value == null && ConfigModel != null)
                {
                    ((EventRecordingConfigModel)ConfigModel).SelectedEvent = ((EventRecordingConfigModel)ConfigModel).RecordingEvents.FirstOrDefault();
                }

                OnPropertyChanged("SelectedEvent");
            }
        }

        private async void DeleteEvent(Event ev)
        {
            _eventInEdit = ev;
            var view = new DeleteEventDialog();
            // The removal itself happens in ClosedDeleteEventDialog, which runs as the dialog
            // closes.
            await DialogHost.Show(view, Globals.RootDialog, ClosedDeleteEventDialog);
        }

        private async void EditEvent(Event ev)
        {
            _eventInEdit = ev;
            // Edits happen on a deep copy, so the stored event is unchanged if the dialog is
            // cancelled. The copy is then given the original's TriggerChannel object in place of
            // its own deep-copied one, so both events share one channel instance.
            var clone = ev.DeepClone();
            clone.TriggerChannel = _eventInEdit.TriggerChannel;
            var viewModel = new NewEventDialogViewModel(_channelInfos, clone);
            var view = new NewEventDialog {DataContext = viewModel};
            await DialogHost.Show(view, Globals.RootDialog, ClosedEditEventDialog);
        }

        private async void AddEvent()
        {
            var viewModel = new NewEventDialogViewModel(_channelInfos);
            var view = new NewEventDialog {DataContext = viewModel};
            await DialogHost.Show(view, Globals.RootDialog, ClosedAddEventDialog);
        }

        private void ClosedDeleteEventDialog(object sender, DialogClosingEventArgs eventargs)
        {
            // Only an explicit true close parameter confirms the deletion. Any other parameter
            // leaves both the model and _eventInEdit untouched.
            if (eventargs.Parameter is bool b && b)
            {
                ((EventRecordingConfigModel)ConfigModel).RemoveEvent(_eventInEdit);
                _eventInEdit = null;
            }
        }
        private void ClosedEditEventDialog(object sender, DialogClosingEventArgs eventargs)
        {
            // The dialog returns the edited clone as its parameter. The edit is applied by adding
            // the clone and then removing the original, not as an in-place update.
            if (eventargs.Parameter is Event e && _eventInEdit != null)
            {
                ((EventRecordingConfigModel)ConfigModel).AddEvent(e);
                ((EventRecordingConfigModel)ConfigModel).RemoveEvent(_eventInEdit);
                _eventInEdit = null;
            }
        }
        private void ClosedAddEventDialog(object sender, DialogClosingEventArgs eventargs)
        {

            // A new event is added only when the dialog closes with an Event parameter; closing
            // with anything else adds nothing.
            if (eventargs.Parameter != null && eventargs.Parameter is Event)
            {
                ((EventRecordingConfigModel)ConfigModel).AddEvent((Event)eventargs.Parameter);
            }

        }

        private IEnumerable<Event> Events
        {
            get { return ((EventRecordingConfigModel)ConfigModel)?.RecordingEvents; }
            set
            {
                // The setter hands the whole sequence to AddEvents. With no model, it only raises
                // the notification.
                if (Equals(Events, value))
                    return;
                ((EventRecordingConfigModel)ConfigModel)?.AddEvents(value);
                OnPropertyChanged("Events");
            }
        }

        /// <inheritdoc />
        public override string Title => $"{Resources.Title_Configuration} > {Resources.Title_RecordingConfiguration} > {Resources.Title_EventRecording}";

        /// <inheritdoc />
        public override void InitializeModel()
        {
            ConfigModel = new EventRecordingConfigModel(GetLogger(), ConnectedDevices.Instance.SelectedDevice, _eventRecording, _channelNameService);
        }


        
        /// <summary>
        /// Blanks the trigger channel name on the given event in place and returns that same
        /// instance, so the caller's object is changed too.
        /// </summary>
        public Event CutCustomName(Event e)
        {
            e.TriggerChannel.Name = "";
            return e;
        }

        /// <inheritdoc />
        public override void AfterModelLoaded()
        {
            var channelInfos = _channelNameService.GetChannelsWithNames(ConnectedDevices.Instance.SelectedDevice);
            using (new CommunicationHandler(ViewTypes.EventRecordingConfiguration))
            {
                // The availability read sits inside the Where lambda, so it is issued once per
                // named channel. ToList forces all of those reads while the CommunicationHandler
                // scope is still open; a lazy query would instead run later, when a dialog
                // enumerated it.
                _channelInfos = channelInfos.Where(x => _channelProvider
                    .ReadAvailableChannelsFromDevice(ConnectedDevices.Instance.SelectedDevice).Contains(x.ChannelType))
                    .ToList();
            }
            // Any model change re-raises ConfigModel, SelectedEvent and Events, so that bindings
            // read them again.
            ConfigModel.PropertyChanged += (sender, args) => { AllPropertyChanged(); };
            // The tracker listens to the model's PropertyChanged event and persists the listed
            // property under the given identity each time that event fires.
            _stateTracker.Configure(ConfigModel)
                .IdentifyAs(Globals.StateTrackerEventConfiguration)
                .AddProperties<EventRecordingConfigModel>(vm => vm.RecordingEventsWithoutEmptyEvents)
                .RegisterPersistTrigger("PropertyChanged")
                .Apply();
            
            // Reset comes after tracking is set up. The two notifications then make the view read
            // the model and the selected event again.
            ConfigModel.Reset();
            OnPropertyChanged("ConfigModel");
            OnPropertyChanged("SelectedEvent");
        }

        private void AllPropertyChanged()
        {
            OnPropertyChanged("ConfigModel");
            OnPropertyChanged("SelectedEvent");
            OnPropertyChanged("Events");
        }
    }
}
