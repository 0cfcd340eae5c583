/*
 * Tests measurements over DemoBus devices: a current-values Measurement started and stopped
 * several times, and MeasureConfig saving and merging. They also cover .cc3 persistence with
 * reopening, recovery and CSV and Excel export, and an auto-save moved to a new file. WaitFor and
 * TryOpen let tests poll state that background threads change. One theory compiles a small
 * executable and runs the measurement there. An exception on a pool thread then ends only that
 * child process, and its exit code shows the result.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garviza.IO.Devices;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Measurement;
using Garviza.IO.Measurement.OldMeasurement;
using Garviza.IO.Measurement.OldMeasurement.Export;
using Garviza.IO.UserSystem;
using Garviza.IO.Util;
using Microsoft.CSharp;
using Xunit;

namespace Garviza.IO.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 s, and stops early once the condition holds. The
        /// final Assert evaluates it once more, so a condition that turned true on the last sleep
        /// still passes.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Turns an IOException, as when the file is missing or still held by the saver, into null,
        /// so WaitFor keeps polling through ?. instead of failing.
        /// </summary>
        private static MeasureConfig TryOpen(string file)
        {
            try
            {
                return CcsMeasurePersistent.OpenMeasureConfig(file);
            }
            catch (IOException)
            {
                return null;
            }
        }

        [Fact]
        public void CurrentValuesMeasurementStartsStopsAndStartsAgain()
        {
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
            {
                var device = DeviceTests.Build(bus);
                var userSystem = new WindowsPCUserSystem();
                // The user system holds this device under its ID, and Measurement is built on it.
                userSystem.ConnectedDevices[device.ID] = device;
                var measurement = new Measurement.Measurement(userSystem);
                // Counted once the Measurement exists. The check after Start shows Start adds no
                // config, so the Last() taken below is one that was already there.
                var configs = ControlCenter.Instance.MeasureConfigs.Count;
                var received = new ManualResetEventSlim();
                // The first DataReceived sets the event; Wait below gives up after 6 s.
                measurement.DataReceived += (s, e) => received.Set();

                measurement.Start();

                Assert.True(received.Wait(6000));
                var first = measurement.MostRecentData;
                Assert.Equal(configs, ControlCenter.Instance.MeasureConfigs.Count);
                // MostRecentData is text of "name : value" pairs with P1 first, and T follows
                // later in it.
                Assert.StartsWith("P1 : 1.01", measurement.MostRecentData);
                Assert.Contains("T : 21.", measurement.MostRecentData);
                Assert.Same(device, measurement.ConnectedDevice.Device);

                measurement.Stop();

                // The measurement runs on the last config ControlCenter holds.
                var mc = ControlCenter.Instance.MeasureConfigs.Last();
                // After Stop the config must stop running, and the newest point of each channel
                // must be NaN.
                WaitFor(() => !mc.Running && mc.Data.Values.All(d => double.IsNaN(d.Last().Value)));

                // the second start shows the same current values again
                measurement.Data.Clear();
                measurement.Start();
                // Data was cleared before this Start, so matching the first text means a fresh
                // reading with the same values arrived.
                WaitFor(() => mc.Running && measurement.MostRecentData == first);
                measurement.Stop();
                WaitFor(() => !mc.Running);

                // a stop at once after the start stops the measurement too
                measurement.Start();
                // Stop follows Start at once. Running is checked only after a 500 ms pause, so a
                // run that started after the Stop would be seen.
                measurement.Stop();
                Thread.Sleep(500);
                Assert.False(mc.Running);
            }
        }

        // Run by the test below in a process of its own: an exception on a pool thread ends a
        // program, while the test host (legacy exception policy) outlives it.
        public static class WithoutSavePath
        {
            /// <summary>
            /// Public and static so the compiled program can call it by its full name. It measures
            /// P1 every 20 ms with saving on and the given path, then requires the count to grow
            /// after the saver had time to start.
            /// </summary>
            public static void Measure(string savePath)
            {
                using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
                {
                    var mc = new MeasureConfig { MeasureInterval = TimeSpan.FromMilliseconds(20) };
                    mc.addChannel(DeviceTests.Build(bus).Channels["P1"]);
                    mc.Settings.Set("EnableSaving", true);
                    mc.Settings.Set("SavePath", savePath);

                    mc.StartMeasure();
                    // a saver starts and writes its header within this time
                    Thread.Sleep(3000);
                    var count = mc.countMeasures();
                    // The count must rise after the 3 s pause, so measuring went on past the
                    // saver's start.
                    WaitFor(() => mc.countMeasures() > count);
                    mc.StopMeasure();
                    WaitFor(() => !mc.Running);
                }
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("no such folder/m.cc3")]
        public void MeasurementWithoutSavePathOrWithAnUnwritableOneGoesOn(string savePath)
        {
            // Placed in the test output folder beside the test assembly the program references, so
            // that assembly and its dependencies load from there.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeasureWithoutSavePath.exe");
            // Compiles a one-line program whose Main calls Measure with the path embedded as a C#
            // string literal; neither theory path contains a quote or backslash.
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { typeof(MeasurementTests).Assembly.Location }, exe) { GenerateExecutable = true },
                "class P { static void Main() { Garviza.IO.Tests.MeasurementTests.WithoutSavePath.Measure(\"" + savePath + "\"); } }");
            Assert.False(compiled.Errors.HasErrors);

            // Type.GetType("Mono.Runtime") is non-null only under Mono, where the executable is
            // started through the mono command.
            var run = Process.Start(Type.GetType("Mono.Runtime") == null ? new ProcessStartInfo(exe) : new ProcessStartInfo("mono", exe));
            // Waits at most 30 s for the child, which needs over 3 s for its sleep alone.
            Assert.True(run.WaitForExit(30000));
            // Exit code 0 means Measure returned normally; an unhandled exception in the child
            // ends it with another code.
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void SaveIntoAMissingFolderFails()
        {
            var mc = new MeasureConfig();
            // The path names a GUID folder that does not exist, so Save has nowhere to create the
            // file.
            mc.Settings.Set("SavePath", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "m.cc3"));

            // ThrowsAny also accepts subclasses such as DirectoryNotFoundException.
            Assert.ThrowsAny<IOException>(() => new CcsMeasurePersistent(mc).Save());
        }

        [Fact]
        public void MergedConfigTakesBackARemovedChannel()
        {
            // A bare PChannel on a new Device, numbered 1.
            var channel = new PChannel(new Device()) { Number = 1 };
            var mc = new MeasureConfig();
            mc.addChannel(channel);
            // Dated a minute before the value the other config gets below.
            mc.AddMeasure(channel, new MeasureData(DateTime.Now.AddMinutes(-1), 1.0));
            // Removing the channel leaves its value 1.0 in mc, as the final assert shows.
            mc.removeChannel(channel);
            var other = new MeasureConfig();
            other.addChannel(channel);
            other.AddMeasure(channel, new MeasureData(DateTime.Now, 2.0));

            // Merging other brings the channel back into mc's Connections as the same object.
            mc.addMeasureConfig(other);

            Assert.Same(channel, mc.Connections.Single());
            // Only values that are not NaN are compared, so NaN points in the series do not affect
            // the check.
            Assert.Equal(new[] { 1.0, 2.0 }, mc.Data[channel].Where(d => !double.IsNaN(d.Value)).Select(d => d.Value));
        }

        [Fact]
        public void SimpleMockShowsItsNewestValue()
        {
            var mock = new MeasurementSimpleMock();
            var received = new ManualResetEventSlim();
            mock.DataReceived += (s, e) => received.Set();

            mock.Start();
            Assert.True(received.Wait(3000));
            mock.Stop();

            // Data offers TryPeek, and the item it returns must equal MostRecentData once the mock
            // has stopped.
            Assert.True(mock.Data.TryPeek(out var newest));
            Assert.Equal(newest, mock.MostRecentData);
        }

        [Fact]
        public void MeasurementIsSavedReopenedRecoveredAndExported()
        {
            // A GUID-named .cc3 in the temp folder, also the base for the .copy.cc3, .mes and .csv
            // files below.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cc3");
            MeasureConfig mc;
            string deviceId;
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
            {
                var device = DeviceTests.Build(bus);
                deviceId = device.ID;
                // A 20 ms interval lets six measures arrive well within WaitFor's 5 s.
                mc = new MeasureConfig { Name = "demo", MeasureInterval = TimeSpan.FromMilliseconds(20) };
                // T is added before P1, so Connections[1] is P1 and the saved order is T then P1.
                mc.addChannel(device.Channels["T"]);
                mc.addChannel(device.Channels["P1"]);
                mc.Settings.Set("SavePath", file);
                mc.Settings.Set("EnableSaving", true);

                mc.StartMeasure();
                WaitFor(() => mc.countMeasures() >= 6);
                mc.StopMeasure();
                // Waits until the file opens and holds as many measures as the config, so the
                // saver has written them all.
                WaitFor(() => TryOpen(file)?.countMeasures() == mc.countMeasures());
            }

            var reopened = CcsMeasurePersistent.OpenMeasureConfig(file);
            Assert.Equal(new[] { "T", "P1" }, reopened.Connections.Select(c => c.Name));
            Assert.Equal(deviceId, reopened.MeasureDevices.Single().ID);
            // P1's values must match exactly and in order after the round trip.
            Assert.Equal(mc.Data[mc.Connections[1]].Select(d => d.Value), reopened.Data[reopened.Connections[1]].Select(d => d.Value));

            // a measurement opened by its file name saves itself again
            var copy = Path.ChangeExtension(file, ".copy.cc3");
            File.Copy(file, copy);
            // Constructing from a file name loads the measurement from that file.
            var persistent = new CcsMeasurePersistent(copy);
            // Deleted after loading, so Save must create the file again from what was loaded.
            File.Delete(copy);
            persistent.Save();
            Assert.Equal(mc.countMeasures(), CcsMeasurePersistent.OpenMeasureConfig(copy).countMeasures());

            // the UTF-8 header reads as .mes and in recovery
            var mes = Path.ChangeExtension(file, ".mes");
            // The same bytes under a .mes name must open to the same count.
            File.Copy(file, mes);
            Assert.Equal(mc.countMeasures(), CcsMeasurePersistent.OpenMeasureConfig(mes).countMeasures());
            // recoverMeasureConfig rebuilds the config straight from the file and must find both
            // channels and every measure.
            var recovered = CcsMeasurePersistent.recoverMeasureConfig(file);
            Assert.Equal(2, recovered.Connections.Count);
            Assert.Equal(mc.countMeasures(), recovered.countMeasures());

            // export, in device and channel order
            var csv = Path.ChangeExtension(file, ".csv");
            ExportCsv.Export(csv, reopened);
            var lines = File.ReadAllLines(csv);
            // lines[5], the sixth row, is the column header: a time column and value columns per
            // channel, P1 before T even though T was added first.
            Assert.StartsWith("Time SerialNumber:LEO Record:P1;SerialNumber:LEO Record:P1 bar;Time SerialNumber:LEO Record:T;", lines[5]);
            var first = lines[6].Split(';');
            // In the first data row, field 1 is P1's value, parsed with the current culture and
            // checked to 5 decimals against the reopened data.
            Assert.Equal(reopened.Data[reopened.Connections[1]][0].Value, double.Parse(first[1], CultureInfo.CurrentCulture), 5);
            // Field 3 of the same row holds T's value.
            Assert.Equal(21.3, double.Parse(first[3], CultureInfo.CurrentCulture), 5);
        }

        [Fact]
        public void AutoSaveMovedToAnotherFileWritesItsHeaderThere()
        {
            var first = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cc3");
            // The same GUID name with a .moved.cc3 ending.
            var second = Path.ChangeExtension(first, ".moved.cc3");
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
            {
                var mc = new MeasureConfig();
                mc.addChannel(DeviceTests.Build(bus).Channels["P1"]);
                // One measure added directly, so exactly one must reach the second file.
                mc.AddMeasure(mc.Connections[0], new MeasureData(DateTime.Now, 1.5));
                mc.Settings.Set("SavePath", first);
                mc.Settings.Set("EnableSaving", true);
                var saver = new CcsMeasurePersistent(mc);

                // Auto-save runs in the background; a non-empty first file shows it has started
                // writing.
                saver.StartAutoSave();
                WaitFor(() => new FileInfo(first).Length > 0);
                mc.Settings.Set("SavePath", second);
                // updateConfig makes the saver take up the changed SavePath, and the second file
                // must then get its own header.
                saver.updateConfig();
                saver.EndAutoSave();

                // The second file must open with the single measure.
                WaitFor(() => TryOpen(second)?.countMeasures() == 1);
            }
        }

        [Fact]
        public void RecoveredMeasurementKeepsItsChannelNames()
        {
            // keys without their xml type: the header does not deserialize, so opening recovers it;
            // its declaration says utf-16, as older headers did, though the bytes are UTF-8
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cc3");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // The XML is written as raw UTF-8 bytes, although its declaration says utf-16.
                writer.Write(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-16\"?><MeasureConfig><ConnectionsDict>"
                    + "<DictionaryEntry><Key>123456:P1 Min</Key><Value>0</Value></DictionaryEntry>"
                    + "<DictionaryEntry><Key>123456:P1 Max</Key><Value>1</Value></DictionaryEntry>"
                    + "</ConnectionsDict></MeasureConfig>"));
                // BinaryWriter writes these little-endian as 4, 2, 8 and 8 bytes after the header
                // bytes.
                writer.Write(uint.MaxValue);
                writer.Write((short)1);
                writer.Write(DateTime.Now.ToBinary());
                writer.Write(1.5);
            }

            // Opening recovers the config and names each channel from the key after the colon, so
            // "123456:P1 Min" becomes "P1 Min".
            var recovered = CcsMeasurePersistent.OpenMeasureConfig(file);
            Assert.Equal(new[] { "P1 Min", "P1 Max" }, recovered.Connections.Select(c => c.Name));
            // The single written value, 1.5, belongs to the second connection, P1 Max.
            Assert.Equal(1.5, recovered.Data[recovered.Connections[1]].Single().Value);

            var csv = Path.ChangeExtension(file, ".csv");
            ExportCsv.Export(csv, recovered);
            // The sixth CSV row carries the recovered name with bar as its unit.
            Assert.Contains(":P1 Max bar;", File.ReadAllLines(csv)[5]);

            // the Excel header names the unit its converted values are in
            var txt = Path.ChangeExtension(file, ".txt");
            // UnitCalculator is a shared singleton, and mbar with factor 1000 is selected only for
            // this export.
            UnitCalculator.Instance.SelectedUnit = new Unit("mbar", 1000);
            try
            {
                ExportExcel.Export(txt, ".", recovered);
            }
            finally
            {
                // Restored in finally, so later code sees bar with factor 1 even if the export
                // throws.
                UnitCalculator.Instance.SelectedUnit = new Unit("bar", 1);
            }
            // The sixth row of the Excel text names mbar, the unit selected during the export.
            Assert.Contains(":P1 Max mbar\t", File.ReadAllLines(txt)[5]);
        }
    }
}
