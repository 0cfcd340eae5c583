/*
 * Tile summarising calibration: it lists the device's channels that also appear in
 * GarvizaProtocol.ChannelSlots and reads an offset and a gain for each. The three arrays share
 * indexes, so Offsets[i] and Gains[i] belong to Channels[i].
 */
using System.Linq;
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.Calibration;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class DeviceCalibrationConfigTileModel : ConfigTileModel
    {
        private readonly IDeviceCalibration _deviceCalibration;
        private readonly IChannelProvider _channelProvider;

        public DeviceCalibrationConfigTileModel(ICommand navigate, IDevice device, IDeviceCalibration deviceCalibration, IChannelProvider channelProvider)
            : base(navigate, device)
        {
            _deviceCalibration = deviceCalibration;
            _channelProvider = channelProvider;
        }

        /// <summary>The calibratable channels; Offsets and Gains run parallel to it.</summary>
        public ChannelType[] Channels { get; private set; }

        public double[] Offsets { get; private set; }

        public double[] Gains { get; private set; }

        protected override void ReadSummary()
        {
            // Keeps the device's channel order and drops any channel not in ChannelSlots; an empty
            // result gives three empty arrays.
            Channels = _channelProvider.ReadAvailableChannelsFromDevice(Device).Where(x => GarvizaProtocol.ChannelSlots.Contains(x)).ToArray();
            // One device read per channel for the offsets, then a second pass for the gains, so n
            // channels cost 2n calibration reads.
            Offsets = Channels.Select(x => _deviceCalibration.ReadOffset(Device, x)).ToArray();
            Gains = Channels.Select(x => _deviceCalibration.ReadGain(Device, x)).ToArray();
        }
    }
}
