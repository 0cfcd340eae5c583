using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
	public interface IGeneralDeviceConfiguration
	{
		/// <summary>
		/// Validation texts cap the name below 64 and the comment below 384 characters.
		/// </summary>
		void WriteDeviceName(IDevice device, string name);
		string ReadDeviceName(IDevice device);

		void WriteDeviceComment(IDevice device, string comment);
		string ReadDeviceComment(IDevice device);
	}
}
