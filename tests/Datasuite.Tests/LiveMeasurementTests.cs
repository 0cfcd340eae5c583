using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Services.LiveData;
using Microsoft.Extensions.Logging.Abstractions;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.LiveMeasurement;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.Entities.Device;
using Xunit;

namespace Datasuite.Tests
{
    [Collection("Settings")]
    public class LiveMeasurementTests
    {
        [Fact]
        public void LiveMeasurementOfTheDemoDeviceCollectsValuesPausesAndKeepsOneSavedRecord()
        {
            var folder = Path.Combine(Path.GetTempPath(), "DatasuiteLive" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Settings.Default.SaveRecordPath = folder;
            ConnectedDevices.Instance.ActivateDemoMode(DeviceType.LeoRecord);
            var files = new MeasurementFileService(new DataRecordMapping(), null);
            var live = new LiveMeasurementService(files, new LiveMeasurement(NullLogger.Instance), new JsonMeasurementDtoMapping(),
                new ReadDeviceInfos(), new ChannelProvider(), null);

            live.Start(500, 60000, "Live test");
            var watch = Stopwatch.StartNew();
            // Record ids count whole seconds: five readings span two, so the record gets its own file.
            while (live.Record.Body.Count < 5 && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            // A pause stops the device readings and marks the gap with a point without values
            // (a reading already under way may still land after it).
            live.Pause();
            Assert.True(live.IsPaused);
            Assert.Contains(live.Record.Body, point => point.Values.All(value => value == null));
            live.Pause();
            Assert.False(live.IsPaused);
            live.Stop();

            var saved = files.ReadRecord(live.Record.Header.RecordId);
            Assert.Equal("Live test", saved.Header.CustomAttributes.RecordName);
            Assert.True(saved.Body.Count >= 3);
            Assert.Equal(saved.Header.MeasurementDefinitionsInBody.Length, saved.Body[0].Values.Length);
            Assert.Contains(saved.Body, point => point.Values.Any(value => value.HasValue));
            // Each save replaces the file of the save before.
            Assert.Equal(new[] { live.Record.Header.RecordId }, files.ReadAllRecordIds());
            Directory.Delete(folder, true);
        }
    }
}
