/*
 * Resolves user-given channel names for a device from three tables: global, per device type and
 * per unique serial number. It layers them so the most specific non-blank name wins, then applies
 * the result to fresh copies from ChannelInfo.GetChannels. Replacing a whole table through its
 * setter raises PropertyChanged with that property's name. Editing a table's contents in place
 * raises nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.Entities.Channel
{
    /// <summary>
    /// Raises PropertyChanged when a name table is replaced, so the program can store the names.
    /// </summary>
    public class ChannelNameService : IChannelNameService, INotifyPropertyChanged
    {
        private Dictionary<string, Dictionary<ChannelType, string>> _deviceSpecificNames = new Dictionary<string, Dictionary<ChannelType, string>>();
        private Dictionary<DeviceType, Dictionary<ChannelType, string>> _deviceTypeSpecificNames = new Dictionary<DeviceType, Dictionary<ChannelType, string>>();
        private Dictionary<ChannelType, string> _globalNames = new Dictionary<ChannelType, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public Dictionary<string, Dictionary<ChannelType, string>> DeviceSpecificNames
        {
            get => _deviceSpecificNames;
            set { _deviceSpecificNames = value; OnPropertyChanged(); }
        }

        public Dictionary<DeviceType, Dictionary<ChannelType, string>> DeviceTypeSpecificNames
        {
            get => _deviceTypeSpecificNames;
            set { _deviceTypeSpecificNames = value; OnPropertyChanged(); }
        }

        public Dictionary<ChannelType, string> GlobalNames
        {
            get => _globalNames;
            set { _globalNames = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// A null device, or one without DeviceInfo, resolves with no serial number and
        /// DeviceType.Unknown, so only global and Unknown-type names apply.
        /// </summary>
        public IEnumerable<ChannelInfo> GetChannelsWithNames(IDevice device) =>
            GetChannelsWithNames(device?.Id, device?.DeviceInfo?.DeviceType ?? DeviceType.Unknown);

        public IEnumerable<ChannelInfo> GetChannelsWithNames(string uniqueSerialNumber, DeviceType deviceType)
        {
            var names = GetChannelNames(uniqueSerialNumber, deviceType);
            var channels = ChannelInfo.GetChannels().ToList();
            foreach (var channel in channels)
            {
                // Channels without a resolved name keep their enum member name from the catalogue.
                if (names.TryGetValue(channel.ChannelType, out var name))
                    channel.Name = name;
            }
            return channels;
        }

        /// <summary>
        /// Null when the catalogue has no entry for the type, e.g. None or NotSupported.
        /// </summary>
        public ChannelInfo GetChannelWithName(IDevice device, ChannelType channelType) =>
            GetChannelsWithNames(device).FirstOrDefault(x => x.ChannelType == channelType);

        public Dictionary<ChannelType, string> GetChannelNames(IDevice device) =>
            GetChannelNames(device?.Id, device?.DeviceInfo?.DeviceType ?? DeviceType.Unknown);

        private Dictionary<ChannelType, string> GetChannelNames(string uniqueSerialNumber, DeviceType deviceType)
        {
            // Filled from the least to the most specific level, so the most specific name stays.
            var names = new Dictionary<ChannelType, string>();
            // Merge ignores a null table, so a null GlobalNames adds nothing.
            Merge(names, GlobalNames);
            if (DeviceTypeSpecificNames != null && DeviceTypeSpecificNames.TryGetValue(deviceType, out var typeNames))
                Merge(names, typeNames);
            // The null check on the serial number matters because Dictionary.TryGetValue throws
            // for a null key.
            if (uniqueSerialNumber != null && DeviceSpecificNames != null && DeviceSpecificNames.TryGetValue(uniqueSerialNumber, out var deviceNames))
                Merge(names, deviceNames);
            return names;
        }

        private static void Merge(Dictionary<ChannelType, string> names, Dictionary<ChannelType, string> level)
        {
            if (level == null) return;
            // Blank names are skipped so they do not hide a lower level. With global P1 "Well",
            // type-level "Inlet" and device-level "  ", P1 resolves to "Inlet".
            foreach (var entry in level.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
                names[entry.Key] = entry.Value;
        }
    }
}
