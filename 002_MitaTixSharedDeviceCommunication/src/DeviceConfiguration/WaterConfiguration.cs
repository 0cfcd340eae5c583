/*
 * Each call maps one water setting to one bus request, with no caching. Switches, the calculation
 * type and channel positions are single config bytes read with F32 and written with F33. Lengths
 * and factors are floats read with F30 and written with F31. The two functions use the same index
 * numbers 0x70 to 0x74 for different settings, so the function, not the index, decides what is
 * addressed. Float reads come back widened to double, while writes take float.
 */
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
    /// <summary>
    /// Water settings: switches, calculation type and channel positions as config bytes (F32
    /// 0x70-0x74), lengths and factors as float coefficients (F30 0x70-0x79).
    /// </summary>
    public class WaterConfiguration : IWaterConfiguration
    {
        /// <summary>
        /// Only the byte value 1 counts as active; any other value reads as false.
        /// </summary>
        public bool IsWaterActive(IDevice device) => ReadByte(device, 0x70) == 1;
        public void ActivateWater(IDevice device) => WriteByte(device, 0x70, 1);
        public void DeactivateWater(IDevice device) => WriteByte(device, 0x70, 0);

        /// <summary>
        /// The raw byte is cast without a check, so a value with no named enum member passes
        /// through as a number.
        /// </summary>
        public DeviceCalculationType ReadWaterCalculationType(IDevice device) => (DeviceCalculationType)ReadByte(device, 0x71);
        public void WriteCalculationType(IDevice device, DeviceCalculationType type) => WriteByte(device, 0x71, (byte)type);

        /// <summary>
        /// The device stores a 4-byte float, so a value written and read back comes back with float
        /// precision.
        /// </summary>
        public double ReadInstallationLength(IDevice device) => ReadFloat(device, 0x70);
        public void WriteInstallationLength(IDevice device, float length) => WriteFloat(device, 0x70, length);

        public double ReadHeightAboveSeaLevel(IDevice device) => ReadFloat(device, 0x71);
        public void WriteHeightAboveSeaLevel(IDevice device, float height) => WriteFloat(device, 0x71, height);

        public double ReadOffset(IDevice device) => ReadFloat(device, 0x72);
        public void WriteOffset(IDevice device, float offset) => WriteFloat(device, 0x72, offset);

        public double ReadDensity(IDevice device) => ReadFloat(device, 0x73);
        public void WriteDensity(IDevice device, float density) => WriteFloat(device, 0x73, density);

        public double ReadGravity(IDevice device) => ReadFloat(device, 0x74);
        public void WriteGravity(IDevice device, float gravity) => WriteFloat(device, 0x74, gravity);

        public double ReadFormFactor(IDevice device) => ReadFloat(device, 0x75);
        public void WriteFormFactor(IDevice device, float factor) => WriteFloat(device, 0x75, factor);

        public double ReadFormWidth(IDevice device) => ReadFloat(device, 0x76);
        public void WriteFormWidth(IDevice device, float width) => WriteFloat(device, 0x76, width);

        public double ReadFormAngle(IDevice device) => ReadFloat(device, 0x77);
        public void WriteFormAngle(IDevice device, float angle) => WriteFloat(device, 0x77, angle);

        public double ReadRelativeWallHeight(IDevice device) => ReadFloat(device, 0x78);
        public void WriteRelativeWallHeight(IDevice device, float height) => WriteFloat(device, 0x78, height);

        public double ReadCupSizeRainCatcher(IDevice device) => ReadFloat(device, 0x79);
        public void WriteCupSizeRainCatcher(IDevice device, float size) => WriteFloat(device, 0x79, size);

        /// <summary>
        /// The value is the channel's position k in the device's channel list, not its bus number.
        /// Writes keep only the low 8 bits.
        /// </summary>
        public int ReadHydrostaticChannel(IDevice device) => ReadByte(device, 0x72);
        public void WriteHydrostaticChannel(IDevice device, int channel) => WriteByte(device, 0x72, (byte)channel);

        public int ReadBarometricChannel(IDevice device) => ReadByte(device, 0x73);
        public void WriteBarometricChannel(IDevice device, int channel) => WriteByte(device, 0x73, (byte)channel);

        /// <summary>
        /// Like the activation switch, only the byte value 1 reads as true.
        /// </summary>
        public bool ReadCompensatePressure(IDevice device) => ReadByte(device, 0x74) == 1;
        public void WriteCompensatePressure(IDevice device, bool compensate) => WriteByte(device, 0x74, compensate ? (byte)1 : (byte)0);

        /// <summary>
        /// The four helpers below add the device's communication and address to each F30 to F33
        /// request.
        /// </summary>
        private static byte ReadByte(IDevice device, byte register) => GarvizaProtocol.F32(device.Communication, device.Address, register);
        private static void WriteByte(IDevice device, byte register, byte value) => GarvizaProtocol.F33(device.Communication, device.Address, register, value);
        private static double ReadFloat(IDevice device, byte register) => GarvizaProtocol.F30(device.Communication, device.Address, register);
        private static void WriteFloat(IDevice device, byte register, float value) => GarvizaProtocol.F31(device.Communication, device.Address, register, value);
    }
}
