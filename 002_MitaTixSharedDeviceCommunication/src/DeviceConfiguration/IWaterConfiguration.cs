/*
 * Configures a device's water calculation: switching it on or off, the calculation type, geometric
 * and site parameters, density and gravity, the hydrostatic and barometric channel numbers,
 * pressure compensation and rain catcher cup size.
 */
using System;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
	public interface IWaterConfiguration
	{
		/// <summary>
		/// Activation is a separate pair of calls rather than a write taking a bool.
		/// </summary>
		bool IsWaterActive(IDevice device);
		void ActivateWater(IDevice device);
		void DeactivateWater(IDevice device);

		/* Calculation Type */
		DeviceCalculationType ReadWaterCalculationType(IDevice device);
		void WriteCalculationType(IDevice device, DeviceCalculationType type);

		double ReadInstallationLength(IDevice device);
		/// <summary>
		/// Numeric settings are written as float but read back as double, so callers pass a
		/// narrower type than they receive.
		/// </summary>
		void WriteInstallationLength(IDevice device, float length);

		double ReadFormFactor(IDevice device);
		void WriteFormFactor(IDevice device, float factor);

		double ReadFormWidth(IDevice device);
		void WriteFormWidth(IDevice device, float width);

		double ReadFormAngle(IDevice device);
		void WriteFormAngle(IDevice device, float angle);

		double ReadRelativeWallHeight(IDevice device);
		void WriteRelativeWallHeight(IDevice device, float height);

		double ReadHeightAboveSeaLevel(IDevice device);
		void WriteHeightAboveSeaLevel(IDevice device, float height);

		double ReadOffset(IDevice device);
		void WriteOffset(IDevice device, float offset);

		double ReadDensity(IDevice device);
		void WriteDensity(IDevice device, float density);

		double ReadGravity(IDevice device);
		void WriteGravity(IDevice device, float gravity);

		/// <summary>
		/// Channels here are plain integers, not ChannelType values as in the calibration and
		/// channel interfaces.
		/// </summary>
		int ReadHydrostaticChannel(IDevice device);
		void WriteHydrostaticChannel(IDevice device, int channel);

		int ReadBarometricChannel(IDevice device);
		void WriteBarometricChannel(IDevice device, int channel);

		bool ReadCompensatePressure(IDevice device);
		void WriteCompensatePressure(IDevice device, bool compensate);

		double ReadCupSizeRainCatcher(IDevice device);
		void WriteCupSizeRainCatcher(IDevice device, float size);
	}
}
