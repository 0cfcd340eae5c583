/*
 * Tile summarising the water calculation: whether it is active, its calculation type, and the
 * hydrostatic and barometric channels. The device stores each channel as a position in its
 * available channel list. The list is therefore read first, and Named turns each position into a
 * named channel.
 */
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class WaterConfigTileModel : ConfigTileModel
    {
        private readonly IWaterConfiguration _waterConfiguration;
        private readonly IChannelNameService _channelNameService;
        private readonly IChannelProvider _channelProvider;

        public WaterConfigTileModel(ICommand navigate, IDevice device, IWaterConfiguration waterConfiguration,
            IChannelNameService channelNameService, IChannelProvider channelProvider)
            : base(navigate, device)
        {
            _waterConfiguration = waterConfiguration;
            _channelNameService = channelNameService;
            _channelProvider = channelProvider;
        }

        public bool IsWaterActive { get; private set; }

        public DeviceCalculationType CalculationType { get; private set; }

        public ChannelInfo HydrostaticChannel { get; private set; }

        /// <summary>Null when the pressure is not compensated.</summary>
        public ChannelInfo BarometricChannel { get; private set; }

        protected override void ReadSummary()
        {
            var channels = _channelProvider.ReadAvailableChannelsFromDevice(Device);
            IsWaterActive = _waterConfiguration.IsWaterActive(Device);
            CalculationType = _waterConfiguration.ReadWaterCalculationType(Device);
            HydrostaticChannel = Named(channels, _waterConfiguration.ReadHydrostaticChannel(Device));
            // The barometric channel is looked up only when pressure compensation is on; otherwise
            // no barometric read is made and the property stays null.
            BarometricChannel = _waterConfiguration.ReadCompensatePressure(Device) ? Named(channels, _waterConfiguration.ReadBarometricChannel(Device)) : null;
        }

        /// <summary>
        /// A position past the end of the list gives null instead of a lookup. For example, with
        /// three channels, position 3 yields null.
        /// </summary>
        private ChannelInfo Named(ChannelType[] channels, int position)
        {
            return position < channels.Length ? _channelNameService.GetChannelWithName(Device, channels[position]) : null;
        }
    }
}
