/*
 * Checks whether a device offers water level, reads its calculation type, and computes a value
 * from supplied physical values.
 */
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.WaterLevel
{
	public interface IWaterLevel
	{
		bool IsWaterLevelAvailable(IDevice device);

		WaterLevelCalculationType ReadCalculationType(IDevice device);

		double ReadCalculatedValue(IDevice device, double[] physicalValues);
	}
}
