/*
 * Tile that reads the whole trigger event in one call. Its summary therefore holds the event kind,
 * intervals, averaging count, trigger values and trigger channel together.
 */
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.EventTrigger;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class EventRecordingConfigTileModel : ConfigTileModel
    {
        private readonly IEventRecordingConfiguration _eventRecordingConfiguration;

        public EventRecordingConfigTileModel(ICommand navigate, IDevice device, IEventRecordingConfiguration eventRecordingConfiguration)
            : base(navigate, device)
        {
            _eventRecordingConfiguration = eventRecordingConfiguration;
        }

        /// <summary>The device's trigger event (NoRecording when there is none).</summary>
        public Event ActiveEvent { get; private set; }

        protected override void ReadSummary()
        {
            // ReadEvent makes several device reads, including the parameter block and the channel
            // list, so this load costs more than one round trip.
            ActiveEvent = _eventRecordingConfiguration.ReadEvent(Device);
        }
    }
}
