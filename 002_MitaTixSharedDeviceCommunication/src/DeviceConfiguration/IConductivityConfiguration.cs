/*
 * Reads and writes a device's conductivity measuring range, carried as an integer value.
 */
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
    public interface IConductivityConfiguration
    {
        void WriteConductivityMeasuringRange(IDevice device, int measuringRange);
        int ReadConductivityMeasuringRange(IDevice device);
    }
}
