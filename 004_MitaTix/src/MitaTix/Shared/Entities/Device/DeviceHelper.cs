namespace MitaTix.Shared.Entities.Device
{
    public static class DeviceHelper
    {
        /// <summary>
        /// "class.group-serial" followed by the suffix, e.g. "10.2-123456": the serial number alone
        /// is unique only within one model.
        /// </summary>
        public static string GenerateUniqueSerialNumber(DeviceInfo info, string serialNumber, string suffix) =>
            $"{info.Class}.{info.Group}-{serialNumber}{suffix}";
    }
}
