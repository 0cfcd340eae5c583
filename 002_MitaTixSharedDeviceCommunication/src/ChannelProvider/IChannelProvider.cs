using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ChannelProvider
{
	/// <summary>
	/// Access to device channels and their values
	/// </summary>
	public interface IChannelProvider
	{
		/// <summary>
		/// Read active channels
		/// </summary>
		ChannelType[] ReadActiveChannelsFromDevice(IDevice device);

		/// <summary>
		/// Read available channels
		/// </summary>
		ChannelType[] ReadAvailableChannelsFromDevice(IDevice device);

		double[] ReadValuesOfPhysicalChannels(IDevice device);
		double[] ReadMaxOfPhysicalChannels(IDevice device);
		double[] ReadMinOfPhysicalChannels(IDevice device);
		/// <summary>
		/// Works from the device type without a device instance; ioTDeviceTypeId is nullable and
		/// may be passed as null.
		/// </summary>
		ChannelType[] GetDeviceStandardChannels(DeviceType deviceType, int? ioTDeviceTypeId);
		ChannelType[] GetDeviceStandardChannels(IDevice device);
		/// <summary>
		/// The return type is nullable, so callers must handle a missing id.
		/// </summary>
		int? GetConnectionTypeId(IDevice device);
	}
}
