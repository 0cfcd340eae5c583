using System.Collections.Generic;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.Entities.Channel
{
    /// <summary>
    /// Names the user gave to channels: for one device (by its unique serial number), for a device
    /// model, or for all devices. The most specific name wins.
    /// </summary>
    public interface IChannelNameService
    {
        Dictionary<string, Dictionary<ChannelType, string>> DeviceSpecificNames { get; set; }

        Dictionary<DeviceType, Dictionary<ChannelType, string>> DeviceTypeSpecificNames { get; set; }

        Dictionary<ChannelType, string> GlobalNames { get; set; }

        /// <summary>The channel catalogue, each channel carrying its name for the device.</summary>
        IEnumerable<ChannelInfo> GetChannelsWithNames(IDevice device);

        IEnumerable<ChannelInfo> GetChannelsWithNames(string uniqueSerialNumber, DeviceType deviceType);

        ChannelInfo GetChannelWithName(IDevice device, ChannelType channelType);

        /// <summary>The custom names that apply to the device.</summary>
        Dictionary<ChannelType, string> GetChannelNames(IDevice device);
    }
}
