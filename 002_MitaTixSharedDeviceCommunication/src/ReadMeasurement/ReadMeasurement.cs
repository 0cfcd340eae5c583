/*
 * Lists the records stored on a device and downloads one record's measurements. ReadEntries reads
 * the identity, channels and water settings once, then reads each table-of-contents entry into a
 * header and derives that header's RecordId. ReadSingleMeasurement rebuilds this list, finds the
 * wanted header by RecordId and reads the record's pages in order through ReadPage. It checks for
 * cancellation before each page and reports progress after it. Header times and the times of every
 * measurement are converted to UTC by the same DateTimeHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Localization;

namespace MitaTix.Shared.DeviceCommunication.ReadMeasurement
{
    /// <summary>
    /// Reads the record table of contents (F96) and the memory pages of one record (F97), see the
    /// register map in GarvizaProtocol. Device times are converted to UTC with the given IANA time
    /// zone (the computer's zone when none is given). A record's id is generated from its
    /// table-of-contents header, so the ids of both reads match.
    /// </summary>
    public class ReadMeasurement : IReadMeasurement
    {
        /// <summary>
        /// A page holds at most 14 four-byte value slots; ReadPage clamps the slot count byte to
        /// this.
        /// </summary>
        private const int SlotsPerPage = 14;

        /// <summary>
        /// Receives the warning for any page whose package type reports an error.
        /// </summary>
        private readonly ILogger _logger;

        public ReadMeasurement(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Raised after each page with an integer percent: a 3-page record reports 33, 66, then
        /// 100.
        /// </summary>
        public event EventHandler<int> ProgressChanged;

        public ObservableCollection<MeasurementFileFormatHeader> ReadTableOfContent(IDevice device)
        {
            return ReadTableOfContent(device, null);
        }

        public ObservableCollection<MeasurementFileFormatHeader> ReadTableOfContent(IDevice device, string ianaTimeZoneName)
        {
            return new ObservableCollection<MeasurementFileFormatHeader>(ReadEntries(device, ianaTimeZoneName).Select(x => x.Header));
        }

        public MeasurementFileFormat ReadSingleMeasurement(IDevice device, MeasurementFileFormatHeader header, CancellationToken cancellationToken = default)
        {
            return ReadSingleMeasurement(device, header, null, cancellationToken);
        }

        public MeasurementFileFormat ReadSingleMeasurement(IDevice device, MeasurementFileFormatHeader header, string ianaTimeZoneName, CancellationToken cancellationToken = default)
        {
            // The whole table, including the identity reads, is read again, so a header from an
            // earlier ReadTableOfContent matches only while the device still yields the same
            // generated id. A record no longer present throws ArgumentException.
            var entry = ReadEntries(device, ianaTimeZoneName).FirstOrDefault(x => x.Header.RecordId == header.RecordId)
                        ?? throw new ArgumentException("The record is not on the device: " + header.RecordId, nameof(header));
            var body = new List<Measurements>();
            // A record's pages are consecutive from FirstPage. A PageCount of 0 gives an empty
            // body and raises no progress events.
            for (var page = 0; page < entry.PageCount; page++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                body.AddRange(ReadPage(device, entry, entry.FirstPage + page));
                ProgressChanged?.Invoke(this, 100 * (page + 1) / entry.PageCount);
            }

            return new MeasurementFileFormat { Header = entry.Header, Body = body };
        }

        private List<RecordEntry> ReadEntries(IDevice device, string ianaTimeZoneName)
        {
            // One helper is shared by all entries and stored in each one, so the page times later
            // use the same zone as the header times.
            var zone = new DateTimeHelper(ianaTimeZoneName);
            var infos = new ReadDeviceInfos.ReadDeviceInfos();
            var channels = new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device);
            var deviceType = infos.ReadDeviceType(device);
            var serialNumber = infos.ReadSerialNumber(device);
            var uniqueSerialNumber = infos.ReadUniqueSerialNumber(device);
            var deviceName = infos.ReadDeviceName(device);
            var deviceTime = infos.ReadDeviceTime(device);
            // Null when water is off; it is computed once and shared by every header.
            var deviceCalculation = ReadDeviceCalculation(device, channels);

            var entries = new List<RecordEntry>();
            // Entry 0's first byte is the record count; since it is a byte, at most 255 records
            // are listed.
            var count = GarvizaProtocol.F96(device.Communication, device.Address, 0)[0];
            for (var n = 1; n <= count; n++)
            {
                var data = GarvizaProtocol.F96(device.Communication, device.Address, (byte)n);
                // Bit k of the 16-bit mask at offset 16 keeps the device's k-th channel, in
                // channel order. Mask 0b101 with channels A, B, C keeps A and C. Channels past
                // position 15 are never selected.
                var mask = GarvizaProtocol.ToUInt16(data, 16);
                // Entry layout: first page at offset 0, page count at 2, first and last time at 4
                // and 8, the interval in milliseconds at 12.
                var entry = new RecordEntry
                {
                    FirstPage = GarvizaProtocol.ToUInt16(data, 0),
                    PageCount = GarvizaProtocol.ToUInt16(data, 2),
                    Interval = TimeSpan.FromMilliseconds(GarvizaProtocol.ToUInt32(data, 12)),
                    Zone = zone
                };
                entry.Header = new MeasurementFileFormatHeader
                {
                    DeviceType = deviceType,
                    SerialNumber = serialNumber,
                    UniqueSerialNumber = uniqueSerialNumber,
                    DeviceName = deviceName,
                    CustomAttributes = new MeasurementFileFormatCustomAttributes { RecordName = deviceName },
                    IanaTimeZoneName = ianaTimeZoneName,
                    FirstMeasurementUTC = zone.ToUtcDateTime(GarvizaProtocol.ToDateTime(data, 4)),
                    LastMeasurementUTC = zone.ToUtcDateTime(GarvizaProtocol.ToDateTime(data, 8)),
                    MeasurementDefinitionsInBody = channels.Where((x, k) => (mask & 1 << k) > 0).Select(x => (int)x).ToArray(),
                    WaterCalculationStoredInDeviceSettings = deviceCalculation
                };
                // The id is generated before the creation times are set, so it does not depend on
                // the moment of reading and repeated reads give matching ids.
                entry.Header.RecordId = MeasurementFileFormatHelper.GenerateRecordId(entry.Header);
                entry.Header.CreationDateTimeUTC = DateTime.UtcNow;
                entry.Header.CreationDateTimeDeviceTime = deviceTime;
                entries.Add(entry);
            }

            return entries;
        }

        /// <summary>
        /// The device's water calculation as the channel calculation of its type, with the device's
        /// channels and parameters (the types mapped as WaterLevel maps them); null when water is
        /// off or the type has no channel calculation.
        /// </summary>
        private static DeviceWaterCalculationSettings ReadDeviceCalculation(IDevice device, ChannelType[] channels)
        {
            var water = new WaterConfiguration();
            if (!water.IsWaterActive(device))
                return null;
            var catalogue = ChannelInfo.GetChannels();
            PressureChannelCalculationModelBase model;
            switch (water.ReadWaterCalculationType(device))
            {
                case DeviceCalculationType.Depth:
                    model = new HeightOfWaterChannelCalculationModel(catalogue);
                    break;
                case DeviceCalculationType.Level:
                    // Only the types whose models take them read the installation length, wellhead
                    // height or weir values.
                    model = new DepthToWaterChannelCalculationModel(catalogue) { InstallationLength = water.ReadInstallationLength(device) };
                    break;
                case DeviceCalculationType.LevelFlow:
                    model = new HeightOfWaterAboveSeaChannelCalculationModel(catalogue)
                        { InstallationLength = water.ReadInstallationLength(device), AbsoluteHeight = water.ReadHeightAboveSeaLevel(device) };
                    break;
                case DeviceCalculationType.OverflowPoleni:
                    model = new OverflowPoleniChannelCalculationModel(catalogue)
                        { WallHeight = water.ReadRelativeWallHeight(device), FormWidth = water.ReadFormWidth(device), FormFactor = water.ReadFormFactor(device) };
                    break;
                case DeviceCalculationType.OverflowThomson:
                    model = new OverflowThomsonChannelCalculationModel(catalogue)
                        { WallHeight = water.ReadRelativeWallHeight(device), FormAngle = water.ReadFormAngle(device), FormFactor = water.ReadFormFactor(device) };
                    break;
                // Any other calculation type is treated like water being off.
                default:
                    return null;
            }

            // A position past the device's channel list names no channel, as on the water page.
            ChannelInfo Channel(int position) => position < channels.Length ? ChannelInfo.GetChannelInfo((int)channels[position]) : null;
            model.HydrostaticPressureChannel = Channel(water.ReadHydrostaticChannel(device));
            model.UseBarometricPressureToCompensate = water.ReadCompensatePressure(device);
            // The barometric channel is set only with compensation on; otherwise it keeps the
            // model's default.
            if (model.UseBarometricPressureToCompensate)
                model.BarometricPressureChannel = Channel(water.ReadBarometricChannel(device));
            model.Density = water.ReadDensity(device);
            model.Gravity = water.ReadGravity(device);
            model.Offset = water.ReadOffset(device);
            // An overflow model fills only OverflowCalculation; every other model fills only
            // WaterLevelCalculation.
            var overflow = model is OverflowPoleniChannelCalculationModel || model is OverflowThomsonChannelCalculationModel;
            return new DeviceWaterCalculationSettings
            {
                WaterLevelCalculation = overflow ? null : model.GetBase(),
                OverflowCalculation = overflow ? model.GetBase() : null
            };
        }

        private List<Measurements> ReadPage(IDevice device, RecordEntry entry, int page)
        {
            // Page layout: byte 0 is the package type, byte 1 the slot count, offset 4 the page
            // time, and four-byte slots from offset 8.
            var data = GarvizaProtocol.F97(device.Communication, device.Address, page);
            var type = (GarvizaDataPackageType)data[0];
            var measurements = new List<Measurements>();
            // An error page is logged, then falls through the next check and yields no
            // measurements.
            if (type == GarvizaDataPackageType.DataPackageError)
                _logger.LogWarning($"Memory page {page} of record {entry.Header.RecordId} reports an error");
            // Without the ChannelCount check, a plain package would add empty measurements
            // forever, since the slot never advances.
            if (type != GarvizaDataPackageType.DataPackage && type != GarvizaDataPackageType.DataPackageWithDeltaTime || entry.ChannelCount == 0)
                return measurements;

            var slots = Math.Min((int)data[1], SlotsPerPage);
            var pageTime = GarvizaProtocol.ToDateTime(data, 4);
            var slot = 0;
            while (true)
            {
                // In a plain package the n-th measurement is at pageTime plus n intervals.
                var time = pageTime + TimeSpan.FromTicks(entry.Interval.Ticks * measurements.Count);
                // In a delta package the first measurement uses pageTime, and each later one first
                // takes a slot holding seconds after pageTime. With 2 channels and 8 slots: values
                // in slots 0–1, then delta slot 2 with values 3–4, then delta slot 5 with values
                // 6–7, giving 3 measurements.
                if (type == GarvizaDataPackageType.DataPackageWithDeltaTime && measurements.Count > 0)
                {
                    if (slot >= slots)
                        break;
                    time = pageTime.AddSeconds(GarvizaProtocol.ToUInt32(data, 8 + 4 * slot++));
                }

                // The loop stops when a full set of values no longer fits. Plain package, 3
                // channels, 14 slots: 4 measurements, and the last 2 slots are ignored.
                if (slot + entry.ChannelCount > slots)
                    break;
                var values = Enumerable.Range(slot, entry.ChannelCount)
                    .Select(x => GarvizaProtocol.ToValue(GarvizaProtocol.ToFloat(data, 8 + 4 * x))).ToArray();
                slot += entry.ChannelCount;
                measurements.Add(new Measurements { Time = entry.Zone.ToUtcDateTime(time), Values = values });
            }

            return measurements;
        }

        /// <summary>
        /// Holds a record's page range and interval next to its header; ChannelCount follows the
        /// header's channel list, so it is only valid after Header is set.
        /// </summary>
        private class RecordEntry
        {
            public int FirstPage { get; set; }
            public int PageCount { get; set; }
            public TimeSpan Interval { get; set; }
            public int ChannelCount => Header.MeasurementDefinitionsInBody.Length;
            public DateTimeHelper Zone { get; set; }
            public MeasurementFileFormatHeader Header { get; set; }
        }
    }
}
