using MitaTix.Shared.Entities.Communication;

namespace MitaTix.Shared.Entities.Device
{
    /// <summary>A device on a bus port.</summary>
    public interface IDevice
    {
        /// <summary>The unique serial number (see DeviceHelper.GenerateUniqueSerialNumber).</summary>
        string Id { get; }

        DeviceInfo DeviceInfo { get; }

        ICommunication Communication { get; }

        /// <summary>Bus address (250 reaches any device, 254 remote transmission units).</summary>
        byte Address { get; set; }

        /// <summary>False for models this program cannot read.</summary>
        bool IsSupported { get; }
    }
}
