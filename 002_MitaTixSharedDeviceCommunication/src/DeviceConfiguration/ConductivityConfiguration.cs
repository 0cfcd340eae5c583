/*
 * Reads and writes the conductivity measuring range, with F32 reading and F33 writing the same
 * configuration byte.
 */
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
    /// <summary>
    /// The conductivity measuring range in mS/cm, config byte F32 0x80.
    /// </summary>
    public class ConductivityConfiguration : IConductivityConfiguration
    {
        private const byte MeasuringRange = 0x80;

        public void WriteConductivityMeasuringRange(IDevice device, int measuringRange)
        {
            // The range is cast to a byte, so only 0 to 255 round-trips; for example, 300 is
            // written as 44.
            GarvizaProtocol.F33(device.Communication, device.Address, MeasuringRange, (byte)measuringRange);
        }

        public int ReadConductivityMeasuringRange(IDevice device)
        {
            return GarvizaProtocol.F32(device.Communication, device.Address, MeasuringRange);
        }
    }
}
