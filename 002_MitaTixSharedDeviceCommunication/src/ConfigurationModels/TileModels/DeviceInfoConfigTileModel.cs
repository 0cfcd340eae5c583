/*
 * Tile showing the device name and comment, each read with one call on the general device
 * configuration and shown as read, with no length check or trimming.
 */
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class DeviceInfoConfigTileModel : ConfigTileModel
    {
        private readonly IGeneralDeviceConfiguration _generalDeviceConfiguration;

        public DeviceInfoConfigTileModel(ICommand navigate, IDevice device, IGeneralDeviceConfiguration generalDeviceConfiguration)
            : base(navigate, device)
        {
            _generalDeviceConfiguration = generalDeviceConfiguration;
        }

        public string DeviceName { get; private set; }

        public string DeviceComment { get; private set; }

        protected override void ReadSummary()
        {
            // Both are plain properties without their own change events; the base Load raises one
            // change for all of them after reading.
            DeviceName = _generalDeviceConfiguration.ReadDeviceName(Device);
            DeviceComment = _generalDeviceConfiguration.ReadDeviceComment(Device);
        }
    }
}
