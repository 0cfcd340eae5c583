/*
 * Tests device-info lookup and the three-level naming of channels. ChannelNameService takes a name
 * first from DeviceSpecificNames, keyed by the device's serial text, then from
 * DeviceTypeSpecificNames for its device type, then from GlobalNames. Otherwise the channel keeps
 * its default name.
 */
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using Xunit;

namespace MitaTix.Shared.Entities.Tests
{
    public class DeviceAndChannelTests
    {
        [Fact]
        public void GetInfoFindsAKnownClassGroupAndGivesUnknownOtherwise()
        {
            var info = DeviceInfo.GetInfo("10.2");
            // Changing this instance must not leak: the next GetInfo call returns ChannelTypes as
            // null, so each call yields its own object.
            info.ChannelTypes = new[] { ChannelType.P1 };

            Assert.Equal(DeviceType.LeoRecord, info.DeviceType);
            Assert.Null(DeviceInfo.GetInfo("10.2").ChannelTypes);
            // An unknown or null type string gives an info with DeviceType.Unknown, while the
            // numeric overload returns null.
            Assert.Equal(DeviceType.Unknown, DeviceInfo.GetInfo("99.9").DeviceType);
            Assert.Equal(DeviceType.Unknown, DeviceInfo.GetInfo(null).DeviceType);
            Assert.Null(DeviceInfo.GetInfo(99, 9));
        }

        [Fact]
        public void DeviceNameBeatsTypeNameBeatsGlobalName()
        {
            // The first argument is the key used to look up DeviceSpecificNames. GetInfo(10, 2)
            // gives LeoRecord, so the Leo5 entry below is ignored.
            var device = new Device.Device("10.2-77", DeviceInfo.GetInfo(10, 2), null, true);
            var service = new ChannelNameService
            {
                GlobalNames = new Dictionary<ChannelType, string> { [ChannelType.P1] = "global", [ChannelType.P2] = "global", [ChannelType.T] = "global" },
                DeviceTypeSpecificNames = new Dictionary<DeviceType, Dictionary<ChannelType, string>>
                {
                    [DeviceType.LeoRecord] = new Dictionary<ChannelType, string> { [ChannelType.P1] = "type", [ChannelType.P2] = "type" },
                    [DeviceType.Leo5] = new Dictionary<ChannelType, string> { [ChannelType.T] = "other type" }
                },
                DeviceSpecificNames = new Dictionary<string, Dictionary<ChannelType, string>>
                {
                    ["10.2-77"] = new Dictionary<ChannelType, string> { [ChannelType.P1] = "device" }
                }
            };

            var channels = service.GetChannelsWithNames(device).ToList();

            Assert.Equal("device", channels.Single(x => x.ChannelType == ChannelType.P1).Name);
            Assert.Equal("type", channels.Single(x => x.ChannelType == ChannelType.P2).Name);
            Assert.Equal("global", channels.Single(x => x.ChannelType == ChannelType.T).Name);
            // TOB1 has no entry at any level, so it keeps its default name. NoChannel is also in
            // the list.
            Assert.Equal("TOB1", channels.Single(x => x.ChannelType == ChannelType.TOB1).Name);
            Assert.Contains(channels, x => x.ChannelType == ChannelType.NoChannel);
            // The service's names leave the shared ChannelInfo defaults untouched.
            Assert.Equal("P1", ChannelInfo.GetChannels().Single(x => x.ChannelType == ChannelType.P1).Name);
        }
    }
}
