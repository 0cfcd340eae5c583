/*
 * Exercises the device-communication readers against demo devices: identity, status flags, channel
 * lists and live values, table of contents and record reads, memory dumps, water level and
 * recording state. Each test builds a fresh device through Demo.Device and its own reader objects.
 * Tests that write to the device through GarvizaProtocol.F93 or a configuration writer do so on
 * their own device before reading back. The live tests wait on the DataReceived event with a
 * timeout, because the values arrive through the event rather than as a return value of Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.LiveMeasurement;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.DeviceCommunication.ReadMeasurement;
using MitaTix.Shared.DeviceCommunication.ReadMemory;
using MitaTix.Shared.DeviceCommunication.WaterLevel;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Communication.DemoDevices;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using Xunit;

namespace MitaTix.Shared.DeviceCommunication.Tests
{
    public class ReadingTests
    {
        /// <summary>
        /// This is the start of the first demo record as the device stores it.
        /// TableOfContentAndOneRecord expects it one hour earlier in UTC when it is read with the
        /// Berlin zone.
        /// </summary>
        private static readonly DateTime RecordStart = new DateTime(2026, 11, 30, 8, 0, 0);

        [Fact]
        public void IdentityOfTheDemoDevice()
        {
            var infos = new ReadDeviceInfos.ReadDeviceInfos();
            var device = Demo.Device();

            Assert.Equal("10.2", infos.ReadDeviceType(device));
            Assert.Equal("123456", infos.ReadSerialNumber(device));
            Assert.Equal("10.2-123456", infos.ReadUniqueSerialNumber(device));
            Assert.Equal("7.10", infos.ReadDeviceFirmwareVersion(device));
            Assert.Equal("Demo LEO Record", infos.ReadDeviceName(device));
            // The same moment serves as the device clock in RecordingStatusFromTheStatusBits.
            Assert.Equal(new DateTime(2026, 12, 1, 12, 0, 0), infos.ReadDeviceTime(device));
        }

        [Fact]
        public void StatusOfTheDemoDevice()
        {
            var status = new ReadDeviceStatus.ReadDeviceStatus();
            var device = Demo.Device();
            // Sets the status that the reads below decode, so changing these bytes changes which
            // of the flag assertions hold.
            GarvizaProtocol.F93(device.Communication, device.Address, 0x01, new byte[] { 0x05, 0x00 });

            Assert.Equal(85, status.ReadBatteryLevelPercent(device));
            Assert.True(status.IsCharging(device));
            Assert.False(status.IsInPeakMode(device));
            Assert.True(status.HasRecordError(device));
            Assert.False(status.IsEndlessRecording(device));
            // A second device on the DCX-22 file reports endless recording, so the flag is read
            // per device rather than fixed.
            Assert.True(status.IsEndlessRecording(Demo.Device(Demo.Dcx22)));
            // 100 / 2048 is about 0.0488 percent, and the comparison uses six decimal places.
            Assert.Equal(100.0 / 2048, status.ReadLastRecordMemoryPercent(device), 6);
            Assert.False(status.IsRecording(device));
        }

        [Fact]
        public void ChannelListAndLiveReading()
        {
            var device = Demo.Device(Demo.Dcx22);
            var provider = new ChannelProvider.ChannelProvider();
            // The provider lists all three channels, while the live reading below returns only two
            // values.
            Assert.Equal(new[] { ChannelType.P1, ChannelType.P2, ChannelType.T }, provider.ReadAvailableChannelsFromDevice(device));
            Assert.Equal(new[] { 1.5, 0.985, 22.4 }, provider.ReadValuesOfPhysicalChannels(device).Select(x => Math.Round(x, 3)));
            Assert.Equal(new[] { 10.0, 10.0, 80.0 }, provider.ReadMaxOfPhysicalChannels(device));

            var live = new LiveMeasurement.LiveMeasurement(NullLogger.Instance);
            // The event handler sets this, so the test thread can block until the first
            // measurement arrives.
            var received = new ManualResetEventSlim();
            Measurements measurements = null;
            live.DataReceived += (sender, m) =>
            {
                measurements = m;
                received.Set();
            };
            // A 50 ms interval makes the first event come quickly, and the wait allows up to 5 s
            // for it.
            live.Start(TimeSpan.FromMilliseconds(50), device);
            Assert.True(received.Wait(5000));
            // Stop must end the run, so IsRunning turns false.
            live.Stop();

            Assert.False(live.IsRunning);
            // Live timestamps carry DateTimeKind.Utc. The values below are rounded only when
            // present, and nulls stay null.
            Assert.Equal(DateTimeKind.Utc, measurements.Time.Kind);
            // DCX-22 5.5 lists P1 and T: P2 is left out
            Assert.Equal(new double?[] { 1.5, 22.4 }, measurements.Values.Select(x => x.HasValue ? Math.Round(x.Value, 3) : x));
        }

        [Fact]
        public void RemoteUnitReportsTheCatalogueChannels()
        {
            var device = Demo.Device(Demo.Gsm2);
            var provider = new ChannelProvider.ChannelProvider();
            var channels = new[] { ChannelType.Input101Relative, ChannelType.Input103Barometric };
            Assert.Equal(channels, provider.ReadAvailableChannelsFromDevice(device));
            // Both values are rounded to three decimals before they are compared.
            Assert.Equal(new[] { 1.013, 0.963 }, provider.ReadValuesOfPhysicalChannels(device).Select(x => Math.Round(x, 3)));
            Assert.Equal(new[] { 10.0, 1.25 }, provider.ReadMaxOfPhysicalChannels(device));
            // The table of contents lists the same channels as integer ids in
            // MeasurementDefinitionsInBody.
            Assert.Equal(channels.Select(x => (int)x), new ReadMeasurement.ReadMeasurement(NullLogger.Instance).ReadTableOfContent(device, "UTC")[0].MeasurementDefinitionsInBody);

            var live = new LiveMeasurement.LiveMeasurement(NullLogger.Instance);
            // A BlockingCollection keeps every row the handler adds, so extra events before Stop
            // do no harm. TryTake waits up to 5 s for the first row.
            var rows = new System.Collections.Concurrent.BlockingCollection<double?[]>();
            live.DataReceived += (sender, m) => rows.Add(m.Values);
            live.Start(TimeSpan.FromSeconds(1), device);
            Assert.True(rows.TryTake(out var row, 5000));
            live.Stop();
            // Every value in the first row must be non-null for both catalogue channels.
            Assert.All(row, x => Assert.NotNull(x));
        }

        [Fact]
        public void TableOfContentAndOneRecord()
        {
            var device = Demo.Device();
            var reader = new ReadMeasurement.ReadMeasurement(NullLogger.Instance);
            var progress = 0;
            // The handler keeps only the last reported percentage, which must end at 100.
            reader.ProgressChanged += (sender, p) => progress = p;

            var toc = reader.ReadTableOfContent(device, "Europe/Berlin");
            // The LEO Record demo memory holds two records, and index 1 is the one with delta
            // times.
            Assert.Equal(2, toc.Count);
            // Read with Europe/Berlin, the stored start of 08:00 local becomes 07:00 UTC, one hour
            // earlier, which is the zone's winter offset.
            Assert.Equal(RecordStart.AddHours(-1), toc[0].FirstMeasurementUTC);
            Assert.Equal(new[] { (int)ChannelType.P1, (int)ChannelType.T }, toc[0].MeasurementDefinitionsInBody);

            var record = reader.ReadSingleMeasurement(device, toc[0], "Europe/Berlin");
            Assert.Equal(toc[0].RecordId, record.Header.RecordId);
            Assert.Equal(100, progress);
            // There are ten rows at one-minute spacing, so row 9 is the last one, nine minutes
            // after the first.
            Assert.Equal(10, record.Body.Count);
            Assert.Equal(RecordStart.AddHours(-1).AddMinutes(9), record.Body[9].Time);
            // Values[0] is P1 and Values[1] is T, in the order of MeasurementDefinitionsInBody.
            Assert.Equal(1.103, record.Body[9].Values[0].Value, 5);
            Assert.Equal(20.4, record.Body[9].Values[1].Value, 5);
        }

        [Fact]
        public void RecordWithDeltaTimes()
        {
            var device = Demo.Device();
            var reader = new ReadMeasurement.ReadMeasurement(NullLogger.Instance);
            // The record is read with UTC, so the times in its body need no zone shift.
            var header = reader.ReadTableOfContent(device, "UTC")[1];

            var record = reader.ReadSingleMeasurement(device, header, "UTC");

            var start = new DateTime(2026, 11, 30, 20, 0, 0);
            // Offsets of 0, 30, 90, 150 and 600 s give uneven gaps of 30, 60, 60 and 450 s.
            Assert.Equal(new[] { 0, 30, 90, 150, 600 }.Select(x => start.AddSeconds(x)), record.Body.Select(x => x.Time));
            Assert.Equal(1.6, record.Body[4].Values[0].Value, 5);
        }

        [Fact]
        public void CancelledRecordRead()
        {
            var device = Demo.Device();
            var reader = new ReadMeasurement.ReadMeasurement(NullLogger.Instance);
            var header = reader.ReadTableOfContent(device, "UTC")[0];

            // The token is already cancelled, so the read must throw before it returns. ThrowsAny
            // also accepts derived types such as TaskCanceledException.
            Assert.ThrowsAny<OperationCanceledException>(() => reader.ReadSingleMeasurement(device, header, "UTC", new CancellationToken(true)));
        }

        [Fact]
        public void MemoryDumpReplaysAsDemoDevice()
        {
            var device = Demo.Device();
            var file = Path.GetTempFileName();
            // The dump is written one string per line into a temp file, which DemoDevice then
            // reads as its memory.
            File.WriteAllLines(file, new ReadMemory.ReadMemory().ReadWholeMemoryAndConfiguration(device));
            // The replay device keeps the original DeviceInfo, so both devices are decoded the
            // same way.
            var replay = new Device("replay", device.DeviceInfo, new DemoDevice("replay", file), true);
            var reader = new ReadMeasurement.ReadMeasurement(NullLogger.Instance);

            var original = reader.ReadTableOfContent(device, "UTC");
            var replayed = reader.ReadTableOfContent(replay, "UTC");

            Assert.Equal(original.Select(x => x.RecordId), replayed.Select(x => x.RecordId));
            // Record 1 has the uneven delta times, so matching times show that the dump keeps the
            // time data and not just the headers.
            Assert.Equal(reader.ReadSingleMeasurement(device, original[1], "UTC").Body.Select(x => x.Time),
                reader.ReadSingleMeasurement(replay, replayed[1], "UTC").Body.Select(x => x.Time));
            // The device comment is read back from the configuration part of the dump.
            Assert.Equal("Well 7, north field", new DeviceConfiguration.GeneralDeviceConfiguration().ReadDeviceComment(replay));
            File.Delete(file);
        }

        [Fact]
        public void WaterLevelOfTheDemoDevice()
        {
            var device = Demo.Device();
            var waterLevel = new WaterLevel.WaterLevel();
            var values = new ChannelProvider.ChannelProvider().ReadValuesOfPhysicalChannels(device);

            Assert.True(waterLevel.IsWaterLevelAvailable(device));
            Assert.Equal(WaterLevelCalculationType.HeightOfWater, waterLevel.ReadCalculationType(device));
            // 1.013 bar × 100000 Pa/bar ÷ (998.2 kg/m³ × 9.80665 m/s²) ≈ 10.348 m of water column.
            var height = 1.013 * 100000 / (998.2 * 9.80665);
            Assert.Equal(height, waterLevel.ReadCalculatedValue(device, values), 3);

            // installation length 10 m, wellhead 350 m above sea level
            var water = new DeviceConfiguration.WaterConfiguration();
            // Writing Level through the configuration switches the reading to depth to water.
            water.WriteCalculationType(device, DeviceCalculationType.Level);
            Assert.Equal(WaterLevelCalculationType.DepthToWater, waterLevel.ReadCalculationType(device));
            // Depth = installation length − height = 10 − 10.348 ≈ −0.348 m.
            Assert.Equal(10 - height, waterLevel.ReadCalculatedValue(device, values), 3);
            water.WriteCalculationType(device, DeviceCalculationType.LevelFlow);
            Assert.Equal(WaterLevelCalculationType.HeightOfWaterAboveSea, waterLevel.ReadCalculationType(device));
            // 340 is the 350 m wellhead minus the 10 m installation length, so the result is 340 +
            // 10.348 ≈ 350.348 m.
            Assert.Equal(340 + height, waterLevel.ReadCalculatedValue(device, values), 3);
        }

        [Fact]
        public void RecordingStatusFromTheStatusBits()
        {
            var device = Demo.Device();
            var service = new ReadRecordingStatusService();
            // Writes the flags word, the trigger word and the start time, then lets the service
            // derive the state from all three.
            void Set(byte flags, byte trigger, DateTime start)
            {
                GarvizaProtocol.F93(device.Communication, device.Address, 0x01, new byte[] { 0, flags });
                GarvizaProtocol.F93(device.Communication, device.Address, 0x07, new byte[] { 0, trigger });
                GarvizaProtocol.F93(device.Communication, device.Address, 0x04, GarvizaProtocol.FromDateTime(start));
            }

            var clock = new DateTime(2026, 12, 1, 12, 0, 0);
            // Flags 0x00 give NotRecording.
            Set(0x00, 0x01, clock);
            Assert.Equal(RecordingStatus.NotRecording, service.ReadRecordingStatus(device));
            Set(0x20, 0x01, clock);
            Assert.Equal(RecordingStatus.Recording, service.ReadRecordingStatus(device));
            // The flags are 0x60 and the start is one day after the device clock, so the state is
            // waiting for the start time.
            Set(0x60, 0x01, clock.AddDays(1));
            Assert.Equal(RecordingStatus.WaitingForStartTime, service.ReadRecordingStatus(device));
            // The start has passed but the trigger is 3 << 2 (12), so the state is waiting for an
            // event.
            Set(0x60, 3 << 2, clock.AddDays(-1));
            Assert.Equal(RecordingStatus.WaitingForEvent, service.ReadRecordingStatus(device));
            // The start has passed and the trigger is 0x01, so the state is recording. The 0x60
            // flags alone therefore do not decide the state.
            Set(0x60, 0x01, clock.AddDays(-1));
            Assert.Equal(RecordingStatus.Recording, service.ReadRecordingStatus(device));
        }

        [Fact]
        public void DeviceThatDoesNotAnswer()
        {
            // Only the address differs from the working demo device; nothing answers at 7, and the
            // read throws TimeoutException.
            var device = Demo.Device(address: 7);

            Assert.Throws<TimeoutException>(() => new ReadDeviceInfos.ReadDeviceInfos().ReadSerialNumber(device));
        }
    }
}
