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

            live.Start(100, 60000, "Live test");
            var watch = Stopwatch.StartNew();
            while ((!live.HasSaveFile || live.Record.Body.Count < 3) && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            // A pause stops the device readings and marks the gap with a point without values.
            live.Pause();
            Assert.True(live.IsPaused);
            Assert.All(live.Record.Body.Last().Values, value => Assert.Null(value));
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
