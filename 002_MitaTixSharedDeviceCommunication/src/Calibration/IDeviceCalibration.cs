/*
 * Defines per-device, per-channel calibration access: offset, gain and manometer zero each come as
 * a read/write pair, plus a reset and a key-zero action that take no value.
 */
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.Calibration
{
	public interface IDeviceCalibration
	{
		/// <summary>
		/// Takes only the device, so unlike every other member it is not scoped to a channel.
		/// </summary>
		void ResetCalibration(IDevice device);

		double ReadOffset(IDevice device, ChannelType channel);
		void WriteOffset(IDevice device, double offset, ChannelType channel);

		double ReadGain(IDevice device, ChannelType channel);
		void WriteGain(IDevice device, double gain, ChannelType channel);

		double ReadManometerZero(IDevice device, ChannelType channel);
		void WriteManometerZero(IDevice device, double zero, ChannelType channel);

		void SetKeyZero(IDevice device, ChannelType channel);
	}
}
