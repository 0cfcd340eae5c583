/*
 * Exercises the device configuration services, and the config models built on them, against
 * Demo.Device(), a demo device named Demo LEO Record, or a DCX22 when Demo.Dcx22 is passed.
 * Service tests write values and read them back through the same or a new service instance. Model
 * tests Load from the device, set properties, check validation errors and dirty state, then Save,
 * which throws InvalidValidationException while the model is invalid. Validation messages are
 * compared by the nameof of the matching Messages member.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using MitaTix.Shared.DeviceCommunication.Calibration;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.Exceptions;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.EventTrigger;
using MitaTix.Shared.WaterCalculation.Calibration;
using Xunit;

namespace MitaTix.Shared.DeviceCommunication.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// One Messages instance serves every model in the class.
        /// </summary>
        private readonly Messages _messages = new Messages();

        [Fact]
        public void NameAndLongCommentWithUmlautsAreWrittenAndReadBackWhole()
        {
            var device = Demo.Device();
            var configuration = new GeneralDeviceConfiguration();
            // The non-ASCII letters must survive the device encoding in both directions.
            var name = "Messstelle Brücke Süd, Wehr Übach, Pegel Größenbach, Ährentals";
            // Thirty-eight copies of the ten-character phrase, trimmed, give a 379-character
            // comment that must come back whole.
            var comment = string.Concat(Enumerable.Repeat("Pegel Süd ", 38)).Trim();

            configuration.WriteDeviceName(device, name);
            configuration.WriteDeviceComment(device, comment);

            Assert.Equal(name, configuration.ReadDeviceName(device));
            Assert.Equal(comment, configuration.ReadDeviceComment(device));
        }

        [Fact]
        public void IntervalChannelsAndStartAtDateAreWrittenAndReadBack()
        {
            var device = Demo.Device();
            var configuration = new RecordingConfiguration();
            // A fixed start time is stored and read back exactly, and it leaves the device
            // prepared to record.
            var start = new DateTime(2026, 12, 24, 6, 30, 0);

            configuration.WriteMeasurementInterval(device, TimeSpan.FromMilliseconds(2500));
            configuration.WriteActiveChannels(device, new[] { ChannelType.T });
            configuration.StartMeasurement(device, start);

            Assert.Equal(TimeSpan.FromMilliseconds(2500), configuration.ReadMeasurementInterval(device));
            // The device lists two record channels; after the write only the second, T, is active.
            Assert.Equal(new[] { false, true }, configuration.ReadAvailableAndActivRecordChannels(device).Select(x => x.IsChannelActive));
            Assert.Equal(start, configuration.ReadRecordStartTime(device));
            Assert.True(configuration.IsPreparedToRecord(device));
        }

        [Fact]
        public void StartAndStopChangeTheRecordingStatus()
        {
            var device = Demo.Device();
            var configuration = new RecordingConfiguration();
            var status = new ReadRecordingStatusService();

            configuration.StartMeasurement(device);
            Assert.Equal(RecordingStatus.Recording, status.ReadRecordingStatus(device));
            // Without a start time, the start is taken from the device clock, so it equals the
            // device time read back.
            Assert.Equal(configuration.ReadDeviceTime(device), configuration.ReadRecordStartTime(device));
            configuration.StopMeasurement(device);
            Assert.Equal(RecordingStatus.NotRecording, status.ReadRecordingStatus(device));
        }

        [Fact]
        public void EventTriggerIsWrittenReadBackAndCleared()
        {
            var device = Demo.Device();
            var configuration = new EventRecordingConfiguration(new ChannelNameService());
            var ev = new Event
            {
                EventType = RecordingEvent.ChBiggerThan, DetectionInterval = TimeSpan.FromSeconds(30), MeasureInterval = TimeSpan.FromSeconds(5),
                MeasurementsForAverage = 3, PrimaryValue = 25.5, TriggerChannel = ChannelInfo.GetChannelInfo((int)ChannelType.T)
            };

            configuration.WriteEvent(device, ev);
            var read = configuration.ReadEvent(device);

            Assert.Equal(RecordingEvent.ChBiggerThan, read.EventType);
            // The trigger channel comes back as ChannelType.T, the channel info it was written
            // with.
            Assert.Equal(ChannelType.T, read.TriggerChannel.ChannelType);
            Assert.Equal(TimeSpan.FromSeconds(30), read.DetectionInterval);
            Assert.Equal(3, read.MeasurementsForAverage);
            Assert.Equal(25.5, read.PrimaryValue);

            // Writing a NoRecording event clears the event trigger.
            configuration.WriteEvent(device, new Event { EventType = RecordingEvent.NoRecording });
            // the demo logger records at its primary interval
            Assert.Equal(RecordingEvent.Interval, configuration.ReadActiveEvent(device));
        }

        [Fact]
        public void WaterConductivityAndOffsetAreWrittenAndReadBack()
        {
            // The water and conductivity settings are exercised on the DCX22 demo memory.
            var device = Demo.Device(Demo.Dcx22);
            var water = new WaterConfiguration();
            var calibration = new DeviceCalibration();

            water.WriteCalculationType(device, DeviceCalculationType.LevelFlow);
            // 1000.5 is exact as a float, so the double read back compares equal without a
            // tolerance.
            water.WriteDensity(device, 1000.5f);
            water.WriteBarometricChannel(device, 1);
            new ConductivityConfiguration().WriteConductivityMeasuringRange(device, 20);
            calibration.WriteOffset(device, -0.25, ChannelType.P2);

            Assert.Equal(DeviceCalculationType.LevelFlow, water.ReadWaterCalculationType(device));
            Assert.Equal(1000.5, water.ReadDensity(device));
            Assert.Equal(1, water.ReadBarometricChannel(device));
            Assert.Equal(20, new ConductivityConfiguration().ReadConductivityMeasuringRange(device));
            Assert.Equal(-0.25, calibration.ReadOffset(device, ChannelType.P2));
            // P1 keeps the offset stored in the demo memory, compared to six digits.
            Assert.Equal(0.002, calibration.ReadOffset(device, ChannelType.P1), 6);

            // ResetCalibration returns the P2 offset, written as -0.25 above, to zero.
            calibration.ResetCalibration(device);
            Assert.Equal(0, calibration.ReadOffset(device, ChannelType.P2));
        }

        [Fact]
        public void DeviceInfoModelRejectsALongNameAndSaves()
        {
            var device = Demo.Device();
            var model = new DeviceInfoConfigModel(NullLogger.Instance, device, new GeneralDeviceConfiguration(), _messages);
            model.Load();
            Assert.Equal("Demo LEO Record", model.DeviceName);

            // Sixty-four characters already fail, so a valid name has at most 63.
            model.DeviceName = new string('x', 64);
            Assert.True(model.HasErrors);
            Assert.Equal(nameof(Messages.DeviceNameMustBeShorterThan64Chars), model.GetErrors(nameof(model.DeviceName)).Cast<string>().Single());
            // Save refuses while errors exist and names the offending property.
            Assert.Equal(nameof(model.DeviceName), Assert.Throws<InvalidValidationException>(() => model.Save()).InvalidProperty);

            model.DeviceName = "Pegel 1";
            // A valid change marks the model dirty, and Save writes it to the device, where a new
            // service reads it back.
            Assert.True(model.IsDirty);
            model.Save();
            Assert.Equal("Pegel 1", new GeneralDeviceConfiguration().ReadDeviceName(device));
        }

        [Fact]
        public void DeviceTimeModelWritesTheTimeToWrite()
        {
            var device = Demo.Device();
            var model = new DeviceTimeConfigModel(NullLogger.Instance, device, new RecordingConfiguration());
            model.Load();
            // Load alone leaves the model clean.
            Assert.False(model.IsDirty);

            model.DeviceTimeToWrite = new DateTime(2027, 1, 2, 3, 4, 5);
            model.Save();

            Assert.Equal(new DateTime(2027, 1, 2, 3, 4, 5), new RecordingConfiguration().ReadDeviceTime(device));
        }

        [Fact]
        public void ConductivityModelRejectsARangeOutOfBoundsAndSaves()
        {
            var device = Demo.Device(Demo.Dcx22);
            var conductivity = new ConductivityConfiguration();
            // Range 2 is stored first, so the model loads a valid value before the edits.
            conductivity.WriteConductivityMeasuringRange(device, 2);
            var model = new ConductivityConfigModel(NullLogger.Instance, device, conductivity, _messages);
            model.Load();

            // A range of 0 is out of bounds and blocks Save; 200 is accepted and written.
            model.MeasuringRange = 0;
            Assert.Equal(nameof(Messages.ConductivityRangeOutOfBounds), model.GetErrors(nameof(model.MeasuringRange)).Cast<string>().Single());
            Assert.Throws<InvalidValidationException>(() => model.Save());

            model.MeasuringRange = 200;
            model.Save();
            Assert.Equal(200, conductivity.ReadConductivityMeasuringRange(device));
        }

        [Fact]
        public void CalibrationModelRejectsAGainOutOfRangeAndSaves()
        {
            var device = Demo.Device();
            var model = new DeviceCalibrationConfigModel(NullLogger.Instance, device, new DeviceCalibration(), new ChannelProvider.ChannelProvider(),
                new CalibrationCalculator(), _messages);
            model.Load();
            var p1 = model.Channels.Single(x => x.Channel == ChannelType.P1);
            // P1 offers a manometer zero and T does not.
            Assert.True(p1.HasManometerZero);
            Assert.False(model.Channels.Single(x => x.Channel == ChannelType.T).HasManometerZero);

            // A gain of 3 is rejected and blocks Save; 1.05 is accepted.
            p1.Gain = 3;
            Assert.True(model.HasErrors);
            Assert.Throws<InvalidValidationException>(() => model.Save());

            p1.Gain = 1.05;
            p1.Offset = 0.01;
            Assert.True(model.IsDirty);
            model.Save();
            // UpdateCalibrationValues refreshes the live channel value, which reads 1.013 after
            // the save.
            model.UpdateCalibrationValues();

            Assert.Equal(1.05, new DeviceCalibration().ReadGain(device, ChannelType.P1), 6);
            Assert.Equal(1.013, p1.Value, 6);
        }

        [Fact]
        public void GeneralRecordingModelNeedsAChannelAndStartsRecording()
        {
            var device = Demo.Device();
            var model = new GeneralRecordingConfigModel(NullLogger.Instance, device, new RecordingConfiguration(), _messages);
            model.Load();

            // With every channel off, the error is attached to the Channels collection rather than
            // to a single channel.
            foreach (var channel in model.Channels)
                channel.IsChannelActive = false;
            Assert.Equal(nameof(Messages.ActivateAtLeastOneChannel), model.GetErrors("Channels").Cast<string>().Single());

            // Index 1 is channel T, as the active channels read back at the end show.
            model.Channels[1].IsChannelActive = true;
            model.MemoryMode = 1;
            // StartToRecordImmediately makes Save also start recording.
            model.StartToRecordImmediately = true;
            model.Save();

            Assert.Equal(1, new RecordingConfiguration().ReadMemoryMode(device));
            Assert.Equal(RecordingStatus.Recording, new ReadRecordingStatusService().ReadRecordingStatus(device));
            Assert.Equal(new[] { ChannelType.T }, new ChannelProvider.ChannelProvider().ReadActiveChannelsFromDevice(device));
        }

        [Fact]
        public void IntervalModelRejectsTooManyMeasurementsAndSaves()
        {
            var device = Demo.Device();
            var events = new EventRecordingConfiguration(new ChannelNameService());
            var model = new IntervalRecordingConfigModel(NullLogger.Instance, device, new RecordingConfiguration(), events, _messages);
            model.Load();
            // The demo memory holds a one-minute primary interval.
            Assert.Equal(TimeSpan.FromMinutes(1), model.PrimaryInterval);

            model.SecondaryIntervalActive = true;
            // For a 4-second secondary interval, 5 averaged measurements are rejected and 4 are
            // saved.
            model.SecondaryInterval = TimeSpan.FromSeconds(4);
            model.SecondaryIntervalMeasurementsForAverage = 5;
            Assert.Equal(nameof(Messages.MeasurementsForAverageMustBeSmallerThanInterval),
                model.GetErrors(nameof(model.SecondaryIntervalMeasurementsForAverage)).Cast<string>().Single());

            model.SecondaryIntervalMeasurementsForAverage = 4;
            model.Save();

            Assert.True(new RecordingConfiguration().SecondaryIntervalActive(device));
            // The secondary interval is stored on the device as the event-triggered interval.
            Assert.Equal(TimeSpan.FromSeconds(4), events.ReadEventTriggeredInterval(device));
        }

        [Fact]
        public void IntervalModelSavesWithAnInactivePrimaryIntervalOfZero()
        {
            var device = Demo.Device();
            var recording = new RecordingConfiguration();
            // An inactive primary interval of zero must not block saving the secondary interval.
            recording.WritePrimaryIntervalStatus(device, false);
            recording.WriteMeasurementInterval(device, TimeSpan.Zero);
            var events = new EventRecordingConfiguration(new ChannelNameService());
            var model = new IntervalRecordingConfigModel(NullLogger.Instance, device, recording, events, _messages);
            model.Load();

            model.SecondaryIntervalActive = true;
            model.SecondaryInterval = TimeSpan.FromMinutes(1);
            model.Save();

            Assert.Equal(TimeSpan.FromMinutes(1), events.ReadEventTriggeredInterval(device));
        }

        [Fact]
        public void EventModelWritesTheSelectedEvent()
        {
            var device = Demo.Device();
            var names = new ChannelNameService();
            var events = new EventRecordingConfiguration(names);
            var model = new EventRecordingConfigModel(NullLogger.Instance, device, events, names);
            // with an interval active the model leaves the device's event alone
            new RecordingConfiguration().WritePrimaryIntervalStatus(device, false);
            // After Load, with no interval active, the model shows the device's event, here
            // NoRecording.
            model.Load();
            Assert.Equal(RecordingEvent.NoRecording, model.SelectedEvent.EventType);

            var low = new Event { EventType = RecordingEvent.Low, PrimaryValue = 0.5, TriggerChannel = names.GetChannelWithName(device, ChannelType.P1) };
            // The new event is added to the model's list and then selected, which marks the model
            // dirty.
            model.AddEvent(low);
            model.SelectedEvent = low;
            Assert.True(model.IsDirty);
            model.Save();

            Assert.Equal(RecordingEvent.Low, events.ReadActiveEvent(device));
        }

        [Fact]
        public void EventModelListsAStoredEventEqualToTheDevicesOnce()
        {
            var device = Demo.Device();
            var names = new ChannelNameService();
            var events = new EventRecordingConfiguration(names);
            var stored = new Event { EventType = RecordingEvent.ChBiggerThan, PrimaryValue = 25.5, TriggerChannel = ChannelInfo.GetChannelInfo((int)ChannelType.T) };
            // The device already holds an event equal to stored before the model loads.
            events.WriteEvent(device, stored);
            var model = new EventRecordingConfigModel(NullLogger.Instance, device, events, names);
            model.Load();

            // Assigning a list that contains an equal event must not add it again next to the
            // event loaded from the device.
            model.RecordingEventsWithoutEmptyEvents = new ObservableCollection<Event> { stored };

            Assert.Single(model.RecordingEventsWithoutEmptyEvents);
        }

        [Fact]
        public void WaterModelRejectsANegativeDensityAndSaves()
        {
            var device = Demo.Device(Demo.Dcx22);
            var names = new ChannelNameService();
            var water = new WaterConfiguration();
            var model = new WaterConfigModel(NullLogger.Instance, device, _messages, water, new ChannelProvider.ChannelProvider(), names);
            model.Load();
            // On the DCX22 the hydrostatic pressure channel is P1 after Load.
            Assert.Equal(ChannelType.P1, model.SelectedHydrostaticPressure.ChannelType);

            var p2 = model.BarometricPressure.Single(x => x.ChannelType == ChannelType.P2);
            // Picking P2 as the barometric channel is a change, so the model turns dirty.
            model.SelectedBarometricPressure = p2;
            Assert.True(model.IsDirty);

            // A negative density and a zero density are both rejected with the same message.
            model.Density = -1;
            Assert.Equal(nameof(Messages.DensityMustBeBiggerThanZero), model.GetErrors(nameof(model.Density)).Cast<string>().Single());
            model.Density = 0;
            Assert.Equal(nameof(Messages.DensityMustBeBiggerThanZero), model.GetErrors(nameof(model.Density)).Cast<string>().Single());

            // a new calculation type restores the values and channels, so it is chosen first
            model.CalculationType = DeviceCalculationType.OverflowThomson;
            // P2 is picked again after the type change, because that change restores the channels.
            model.SelectedBarometricPressure = p2;
            model.Density = 1020;
            model.FormAngle = 90;
            model.FormWidth = 0.4;
            // Save writes density, angle and width, turns pressure compensation on, and stores P2
            // as barometric channel 1.
            model.Save();

            Assert.Equal(1020, water.ReadDensity(device));
            Assert.Equal(90, water.ReadFormAngle(device));
            Assert.True(water.ReadCompensatePressure(device));
            Assert.Equal(1, water.ReadBarometricChannel(device));
        }

        [Fact]
        public void WaterModelRejectsTheHydrostaticChannelAsBarometric()
        {
            var device = Demo.Device();
            var model = new WaterConfigModel(NullLogger.Instance, device, _messages, new WaterConfiguration(), new ChannelProvider.ChannelProvider(), new ChannelNameService());
            model.Load();
            Assert.Contains(model.SelectedHydrostaticPressure, model.HydrostaticPressure);

            // Switching barometric pressure on selects P1, the same channel as the hydrostatic
            // one, so the model flags the barometric selection.
            model.UseBarometricPressure = true;

            Assert.Equal(ChannelType.P1, model.SelectedBarometricPressure.ChannelType);
            Assert.Equal(ChannelType.P1, model.SelectedHydrostaticPressure.ChannelType);
            Assert.Equal(nameof(Messages.BarometricChannelMustBeDifferent), model.GetErrors(nameof(model.SelectedBarometricPressure)).Cast<string>().Single());
        }
    }
}
