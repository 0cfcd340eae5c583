/*
 * Tile whose only summary value is the conductivity measuring range, taken as an int straight from
 * the device call with no conversion.
 */
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class ConductivityConfigTileModel : ConfigTileModel
    {
        private readonly IConductivityConfiguration _conductivityConfiguration;

        public ConductivityConfigTileModel(ICommand navigate, IDevice device, IConductivityConfiguration conductivityConfiguration)
            : base(navigate, device)
        {
            _conductivityConfiguration = conductivityConfiguration;
        }

        /// <summary>Full scale in mS/cm.</summary>
        public int MeasuringRange { get; private set; }

        protected override void ReadSummary()
        {
            // Runs on each load; an exception here propagates out of the base Load after it sets
            // HasLoadingError.
            MeasuringRange = _conductivityConfiguration.ReadConductivityMeasuringRange(Device);
        }
    }
}
