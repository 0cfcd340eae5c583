using Datasuite.Models;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.Entities.Device;
using Xunit;

namespace Datasuite.Tests
{
    [Collection("Settings")]
    public class DemoModeTests
    {
        [Fact]
        public void EveryOfferedDemoDeviceIdentifiesAsItsTypeAndAnswersTheStatusReads()
        {
            // The six demo devices the main window offers.
            foreach (var type in new[] { DeviceType.LeoRecord, DeviceType.Leo5, DeviceType.DCX22, DeviceType.ADT1, DeviceType.GSM2, DeviceType.ARC1 })
            {
                ConnectedDevices.Instance.ActivateDemoMode(type);
                var device = ConnectedDevices.Instance.SelectedDevice;
                var infos = new ReadDeviceInfos();

                Assert.Equal(type, DeviceInfo.GetInfo(infos.ReadDeviceClass(device), infos.ReadDeviceGroup(device)).DeviceType);
                Assert.InRange(new ReadDeviceStatus().ReadBatteryLevelPercent(device), 0, 100);
                Assert.NotEmpty(new ChannelProvider().ReadValuesOfPhysicalChannels(device));
            }
        }
    }
}
