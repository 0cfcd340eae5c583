/*
 * Computes a water level from physical values that were already read, using the device's water
 * settings. One WaterConfiguration instance reads those settings from the device again on every
 * call. ReadCalculatedValue takes the pressure by channel position and subtracts the barometric
 * value when compensation is on. It then hands the pressure to the calculator that
 * ReadCalculationType selects.
 */
using System;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.WaterCalculation.WaterCalculation;

namespace MitaTix.Shared.DeviceCommunication.WaterLevel
{
    /// <summary>
    /// The water level the device's water settings describe: Depth gives the height of water,
    /// Level the depth to water (installation length) and LevelFlow the height above sea level
    /// (installation length and wellhead height), from the hydrostatic pressure less the
    /// barometric one when compensation is on.
    /// </summary>
    public class WaterLevel : IWaterLevel
    {
        private readonly WaterConfiguration _waterConfiguration = new WaterConfiguration();

        /// <summary>
        /// False when water is off, and also for the overflow types; only Depth, Level and
        /// LevelFlow give a level.
        /// </summary>
        public bool IsWaterLevelAvailable(IDevice device)
        {
            if (!_waterConfiguration.IsWaterActive(device))
                return false;
            var type = _waterConfiguration.ReadWaterCalculationType(device);
            return type == DeviceCalculationType.Depth || type == DeviceCalculationType.Level || type == DeviceCalculationType.LevelFlow;
        }

        public WaterLevelCalculationType ReadCalculationType(IDevice device)
        {
            // Unlike IsWaterLevelAvailable, this does not check whether water is active. It throws
            // InvalidOperationException for any other type, so the caller checks availability
            // first.
            switch (_waterConfiguration.ReadWaterCalculationType(device))
            {
                case DeviceCalculationType.Depth:
                    return WaterLevelCalculationType.HeightOfWater;
                case DeviceCalculationType.Level:
                    return WaterLevelCalculationType.DepthToWater;
                case DeviceCalculationType.LevelFlow:
                    return WaterLevelCalculationType.HeightOfWaterAboveSea;
                default:
                    throw new InvalidOperationException("The device's water calculation gives no water level");
            }
        }

        public double ReadCalculatedValue(IDevice device, double[] physicalValues)
        {
            // The channel settings are positions in physicalValues. With values 1.5 at the
            // hydrostatic position and 1.0 at the barometric one and compensation on, the pressure
            // is 0.5. A position past the array's end throws.
            var pressure = physicalValues[_waterConfiguration.ReadHydrostaticChannel(device)];
            if (_waterConfiguration.ReadCompensatePressure(device))
                pressure -= physicalValues[_waterConfiguration.ReadBarometricChannel(device)];

            var density = _waterConfiguration.ReadDensity(device);
            var gravity = _waterConfiguration.ReadGravity(device);
            var offset = _waterConfiguration.ReadOffset(device);
            // Pressure and the settings are read before ReadCalculationType, so a non-level type
            // throws only after those reads.
            switch (ReadCalculationType(device))
            {
                case WaterLevelCalculationType.HeightOfWater:
                    return WaterHeightCalculator.Calculate(pressure, density, gravity, offset);
                case WaterLevelCalculationType.DepthToWater:
                    return WaterDepthCalculator.Calculate(pressure, _waterConfiguration.ReadInstallationLength(device), density, gravity, offset);
                // ReadCalculationType returns only three values, so this default branch is the
                // height-above-sea case, the only one that reads the wellhead height.
                default:
                    return WaterHeightAboveSeaCalculator.Calculate(pressure, _waterConfiguration.ReadInstallationLength(device),
                        _waterConfiguration.ReadHeightAboveSeaLevel(device), density, gravity, offset);
            }
        }
    }
}
