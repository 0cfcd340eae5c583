using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Channel;
using static MitaTix.Shared.Entities.Channel.ChannelType;

namespace MitaTix.Shared.Entities.Device
{
    /// <summary>
    /// A device model found by its identification (class and group, as F48 reports them) and
    /// the channels of one device. The catalogue hands out copies, which callers fill with the
    /// channels read from the device.
    /// </summary>
    public class DeviceInfo
    {
        private static readonly DeviceInfo[] Catalogue =
        {
            Entry(DeviceType.Unknown, "Unknown device", 0, 0),
            Entry(DeviceType.DCX22, "DCX-22", 5, 5, P1, T),
            Entry(DeviceType.DCX22, "DCX-22", 5, 6, P1, T),
            Entry(DeviceType.DCX18ECO, "DCX-18 ECO", 5, 7, P1, T),
            Entry(DeviceType.DCX22, "DCX-22", 5, 8, P1, T),
            Entry(DeviceType.DCX22AA, "DCX-22 AA", 5, 5, P1, P2, T, TOB1, TOB2),
            Entry(DeviceType.DCX_CTD, "DCX-22 CTD", 5, 10, P1, T, ConTc, ConRaw),
            Entry(DeviceType.LeoRecord, "LEO Record", 10, 2, P1, T),
            Entry(DeviceType.K114, "K-114", 20, 1),
            Entry(DeviceType.K114, "K-114", 20, 2),
            Entry(DeviceType.K114_BT, "K-114 BT", 20, 5),
            Entry(DeviceType.Leo5, "LEO 5", 30, 1, P1, T),
            Entry(DeviceType.GSM1, "GSM-1", 100, 1, Input101Relative, Input103Barometric),
            Entry(DeviceType.GSM2, "GSM-2", 100, 2, Input101Relative, Input103Barometric),
            Entry(DeviceType.GSM3, "GSM-3", 100, 3, Input101Relative, Input103Barometric),
            Entry(DeviceType.ARC1, "ARC-1", 100, 4, Input101Relative, Input103Barometric),
            Entry(DeviceType.ARC1_lora, "ARC-1 LoRa", 100, 5, Input101Relative, Input103Barometric),
            Entry(DeviceType.ADT1, "ADT-1", 100, 6, Input101Relative, Input103Barometric),
            Entry(DeviceType.ADT1_cellular, "ADT-1 cellular", 100, 7, Input101Relative, Input103Barometric),
            Entry(DeviceType.LEO2, "LEO 2", 101, 1, P1, T),
            Entry(DeviceType.DIOR, "DIOR", 101, 2, P1, T),
            Entry(DeviceType.DCX_22, "DCX-22 (remote)", 101, 3, P1, T),
            Entry(DeviceType.PR_46, "PR-46", 101, 4, P1, T),
            Entry(DeviceType.PAA_36XW, "PAA-36XW", 101, 5, P1, T),
            Entry(DeviceType.PA_46, "PA-46", 101, 6, P1, T),
            Entry(DeviceType.PA_46X, "PA-46X", 101, 7, P1, T),
        };

        public DeviceType DeviceType { get; set; }

        public string Name { get; set; }

        public int Class { get; set; }

        public int Group { get; set; }

        /// <summary>The channels the model has.</summary>
        public ChannelType[] PhysicalChannelTypes { get; set; }

        /// <summary>The channels read from the device; ChannelMaxValues and ChannelMinValues run parallel to it.</summary>
        public ChannelType[] ChannelTypes { get; set; }

        public double[] ChannelMaxValues { get; set; }

        public double[] ChannelMinValues { get; set; }

        private static DeviceInfo Entry(DeviceType type, string name, int deviceClass, int group, params ChannelType[] channels) =>
            new DeviceInfo { DeviceType = type, Name = name, Class = deviceClass, Group = group, PhysicalChannelTypes = channels };

        private DeviceInfo Copy()
        {
            var copy = (DeviceInfo)MemberwiseClone();
            copy.PhysicalChannelTypes = (ChannelType[])PhysicalChannelTypes.Clone();
            return copy;
        }

        /// <summary>One entry per model (the first class and group of each), as copies.</summary>
        public static IEnumerable<DeviceInfo> GetDevices() =>
            Catalogue.GroupBy(x => x.DeviceType).Select(x => x.First().Copy()).ToList();

        /// <summary>The model with this class and group, or null. DCX22AA shares 5.5 with DCX22 (the
        /// device tells it apart by its channels), so 5.5 gives DCX22.</summary>
        public static DeviceInfo GetInfo(int deviceClass, int deviceGroup) =>
            Catalogue.FirstOrDefault(x => x.Class == deviceClass && x.Group == deviceGroup)?.Copy();

        /// <summary>The model of a "class.group" text (a record's DeviceType); Unknown when it names none.</summary>
        public static DeviceInfo GetInfo(string deviceType)
        {
            var parts = (deviceType ?? string.Empty).Split('.');
            if (parts.Length == 2 && int.TryParse(parts[0], out var deviceClass) && int.TryParse(parts[1], out var group))
                return GetInfo(deviceClass, group) ?? GetInfo(0, 0);
            return GetInfo(0, 0);
        }
    }
}
