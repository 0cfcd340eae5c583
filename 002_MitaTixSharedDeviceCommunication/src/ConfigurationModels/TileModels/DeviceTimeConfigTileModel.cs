/*
 * Tile comparing the device clock, read on load, with a computer time pushed in through
 * UpdateComputerTime.
 */
using System;
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    /// <summary>
    /// The device clock and how far it is from the computer time the caller hands in.
    /// </summary>
    public class DeviceTimeConfigTileModel : ConfigTileModel, IUseComputerTime
    {
        private readonly IRecordingConfiguration _recordingConfiguration;

        public DeviceTimeConfigTileModel(ICommand navigate, IDevice device, IRecordingConfiguration recordingConfiguration)
            : base(navigate, device)
        {
            _recordingConfiguration = recordingConfiguration;
        }

        public DateTime DeviceTime { get; private set; }

        /// <summary>
        /// Null until UpdateComputerTime is first called, which keeps Deviation null as well.
        /// </summary>
        public DateTime? ComputerTime { get; private set; }

        /// <summary>Device time less computer time.</summary>
        public TimeSpan? Deviation => DeviceTime - ComputerTime;

        /// <summary>
        /// Also raises Deviation because it is computed from ComputerTime, while DeviceTime changes
        /// only on load. For example, a device time of 10:00:05 and a computer time of 10:00:00
        /// give a Deviation of +5 s.
        /// </summary>
        public void UpdateComputerTime(DateTime time)
        {
            ComputerTime = time;
            OnPropertyChanged(nameof(ComputerTime));
            OnPropertyChanged(nameof(Deviation));
        }

        protected override void ReadSummary()
        {
            DeviceTime = _recordingConfiguration.ReadDeviceTime(Device);
        }
    }
}
