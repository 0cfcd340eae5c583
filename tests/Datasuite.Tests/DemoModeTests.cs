/*
 * Runs the demo devices of the shared ConnectedDevices singleton through device reads, a recording
 * settings page, the memory-read dialog and record mapping. Each test but the last switches the
 * singleton to a demo device first, so state left on that device can carry over between tests. The
 * Settings collection keeps xUnit from running these tests alongside other classes in it. The last
 * test builds its own Device over the LeoRecord memory file, saves water calculation settings to
 * it and checks that they come back in a record's header and reach the record chooser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.ViewModels;
using Datasuite.ViewModels.DeviceConfig;
using Datasuite.ViewModels.Dialogs;
using Datasuite.ViewModels.DeviceConfig.ValidationMessages;
using Microsoft.Extensions.Logging.Abstractions;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.DeviceCommunication.ReadMeasurement;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Communication.DemoDevices;
using MitaTix.Shared.Entities.Device;
using Xunit;

namespace Datasuite.Tests
{
    [Collection("Settings")]
    public class DemoModeTests
    {
        [Fact]
        public void EveryOfferedDemoDeviceIdentifiesAsItsTypeAndAnswersTheStatusReads()
        {
            // The six demo devices the main window offers.
            foreach (var type in new[] { DeviceType.LeoRecord, DeviceType.Leo5, DeviceType.DCX22, DeviceType.ADT1, DeviceType.GSM2, DeviceType.ARC1 })
            {
                // SelectedDevice is read right after ActivateDemoMode, so each pass queries the
                // device of that loop's type.
                ConnectedDevices.Instance.ActivateDemoMode(type);
                var device = ConnectedDevices.Instance.SelectedDevice;
                var infos = new ReadDeviceInfos();

                // The class and group numbers read from the device must map back through
                // DeviceInfo.GetInfo to the requested type, so each device must answer as the type
                // it was activated as.
                Assert.Equal(type, DeviceInfo.GetInfo(infos.ReadDeviceClass(device), infos.ReadDeviceGroup(device)).DeviceType);
                // The battery reading is a percentage and must lie from 0 to 100, both ends
                // included.
                Assert.InRange(new ReadDeviceStatus().ReadBatteryLevelPercent(device), 0, 100);
                // At least one physical channel value must come back, otherwise NotEmpty fails.
                Assert.NotEmpty(new ChannelProvider().ReadValuesOfPhysicalChannels(device));
            }
        }

        [Fact]
        public void GeneralRecordingPageRaisesItsStartModeWhenTheDeviceSettingsLoad()
        {
            ConnectedDevices.Instance.ActivateDemoMode(DeviceType.LeoRecord);
            var page = new GeneralRecordingConfigurationViewModel(null, null, new RecordingConfiguration(), new ValidationErrorMessages());
            // InitializeModel runs before the handler is attached, so any names it raises itself
            // are not counted.
            page.InitializeModel();
            var raised = new List<string>();
            // Every raised name is kept in order, duplicates included, and Contains below needs
            // only one StartMode among them.
            page.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Load is the only call made while the handler listens, so a StartMode entry can only
            // come from loading the device settings.
            page.ConfigModel.Load();

            // The start mode picker binds StartMode, so it shows the loaded mode only when told.
            Assert.Contains(nameof(page.StartMode), raised);
        }

        [Fact]
        public void ReadMemoryDialogStillReadsTheDemoDeviceAfterCancelWasPressedBeforeTheRead()
        {
            ConnectedDevices.Instance.ActivateDemoMode(DeviceType.LeoRecord);
            // A fresh GUID in the name keeps runs from sharing a file or finding one left by an
            // earlier run.
            var file = Path.Combine(Path.GetTempPath(), "DatasuiteMemory" + Guid.NewGuid().ToString("N") + ".txt");
            // SaveFile is where the dialog writes what it reads, and the assertions below read
            // that file.
            var dialog = new ReadMemoryDialogViewModel { SaveFile = file, IncludeConfiguration = false };

            // Cancel runs before any read has started, and the read started next must still run to
            // the end despite that earlier cancel.
            dialog.CancelReadingCommand.Execute(null);
            dialog.ReadMemoryCommand.Execute(null);
            // The loop polls IsFinished every 50 ms, at most 600 times (about 30 s), and leaves as
            // soon as it is set.
            for (var wait = 0; !dialog.IsFinished && wait < 600; wait++)
            {
                Thread.Sleep(50);
            }

            // Fails only when the 30 s wait ran out before the dialog finished.
            Assert.True(dialog.IsFinished);
            Assert.False(dialog.ReadError || dialog.SendError);
            // At least one written line must begin with "F48 ", so the device memory really
            // reached the file.
            Assert.Contains(File.ReadAllLines(file), line => line.StartsWith("F48 "));
            // The file is deleted only when every assert passed, so a failing run leaves it in the
            // temp folder.
            File.Delete(file);
        }

        [Fact]
        public void RecordReadFromADeviceWithWaterCalculationOnCarriesItsDeviceCalculation()
        {
            // A device of its own, so the demo device other tests select keeps its water settings.
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "DemoDeviceMemory", "DemoLeoRecordMemory.txt");
            // DeviceInfo.GetInfo(10, 2) looks the info up by class and group numbers, as the first
            // test does with the numbers it reads.
            var device = new Device("REC-10.2-DEMODevice", DeviceInfo.GetInfo(10, 2), new DemoDevice("DEMO LEO Record", file), true);
            var water = new WaterConfigModel(NullLogger.Instance, device, new ValidationErrorMessages(), new WaterConfiguration(), new ChannelProvider(), new ChannelNameService());
            // Load reads the current water settings before two of them change, so Save writes them
            // back with only those changes.
            water.Load();
            water.CalculationType = DeviceCalculationType.OverflowThomson;
            water.FormAngle = 45;
            water.Save();
            var reader = new ReadMeasurement(NullLogger.Instance);

            // Reads the first table-of-content entry, so the device must hold at least one record
            // or the index throws.
            var record = reader.ReadSingleMeasurement(device, reader.ReadTableOfContent(device)[0]);

            // The calculation stored in the device settings is rebuilt from the record header into
            // a Thomson model, so its angle and pressure channel can be checked.
            var thomson = new OverflowThomsonChannelCalculationModel(record.Header.WaterCalculationStoredInDeviceSettings.OverflowCalculation);
            Assert.Equal(45, thomson.FormAngle);
            Assert.Equal(ChannelType.P1, thomson.HydrostaticPressureChannel.ChannelType);
            // The view model's constructor needs WPF's CollectionViewSource, which Mono lacks.
            var choose = (ChooseDataRecordViewModel)FormatterServices.GetUninitializedObject(typeof(ChooseDataRecordViewModel));
            // The file-format record is mapped to a DataRecord, the type SelectedRecord holds.
            choose.SelectedRecord = new DataRecordMapping().Map(record);
            Assert.True(choose.HasDeviceCalculation);
        }
    }
}
