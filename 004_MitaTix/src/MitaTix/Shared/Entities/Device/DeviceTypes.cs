using System.Collections.Generic;

namespace MitaTix.Shared.Entities.Device
{
    /// <summary>Facts about device models.</summary>
    public static class DeviceTypes
    {
        public enum languages
        {
            en,
            de
        }

        /// <summary>Picture file of a model under Resources\Devices; models without one are absent.</summary>
        public static Dictionary<DeviceType, string> PictureFileName { get; } = new Dictionary<DeviceType, string>();

        /// <summary>Product page of each model in a language; models without one are absent.</summary>
        public static Dictionary<DeviceType, string> ProductUrl(languages language) => new Dictionary<DeviceType, string>();

        /// <summary>True for the converters that join the computer to the bus.</summary>
        public static bool IsConverter(DeviceType deviceType) => deviceType == DeviceType.K114 || deviceType == DeviceType.K114_BT;

        /// <summary>True for remote transmission units; they answer at bus address 254.</summary>
        public static bool IsIotDevice(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.GSM1:
                case DeviceType.GSM2:
                case DeviceType.GSM3:
                case DeviceType.ARC1:
                case DeviceType.ARC1_lora:
                case DeviceType.ADT1:
                case DeviceType.ADT1_cellular:
                    return true;
                default:
                    return false;
            }
        }
    }
}
