/*
 * Tile summarising recording: the memory mode, the names of the active record channels, the record
 * start time and whether the device is prepared to record. Each value comes from its own recording
 * configuration call.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class GeneralRecordingConfigTileModel : ConfigTileModel
    {
        private readonly IRecordingConfiguration _recordingConfiguration;

        public GeneralRecordingConfigTileModel(ICommand navigate, IDevice device, IRecordingConfiguration recordingConfiguration)
            : base(navigate, device)
        {
            _recordingConfiguration = recordingConfiguration;
        }

        public int MemoryMode { get; private set; }

        /// <summary>The names of the recorded channels.</summary>
        public string[] RecordedChannels { get; private set; }

        public DateTime RecordStartTime { get; private set; }

        public bool IsPreparedToRecord { get; private set; }

        protected override void ReadSummary()
        {
            MemoryMode = _recordingConfiguration.ReadMemoryMode(Device);
            // Of all channels the device reports, only those flagged active are kept, in device
            // order; an empty array means no channel is active.
            RecordedChannels = _recordingConfiguration.ReadAvailableAndActivRecordChannels(Device)
                .Where(x => x.IsChannelActive).Select(x => x.RecordChannelName).ToArray();
            RecordStartTime = _recordingConfiguration.ReadRecordStartTime(Device);
            IsPreparedToRecord = _recordingConfiguration.IsPreparedToRecord(Device);
        }
    }
}
