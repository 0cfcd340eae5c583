/*
 * Builds devices with DeviceFactory over a DemoBus connection and checks the type, channels and
 * fields it derives from each demo device's answers. Write sends a request straight to a
 * DemoDevice, bypassing the bus, to change what it answers. The tests then see the changed answers
 * through the factory. The last test writes its own memory file, then saves and reopens a
 * MeasureConfig holding the built device's P1 channel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garviza.IO.Communication;
using Garviza.IO.Devices;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types;
using Garviza.IO.Measurement.OldMeasurement;
using MitaTix.Shared.Entities.Communication.DemoDevices;
using Xunit;

namespace Garviza.IO.Tests
{
    public class DeviceTests
    {
        internal static Device Build(DemoBus bus)
        {
            var con = CommunicationManager.Instance.GetKpProtocol(bus.PortName);
            return DeviceFactory.Instance.CreateTransmitter(con, con.Com.getConfigCopy(), 250);
        }

        /// <summary>
        /// Calls GarvizaProtocol.Request on the device directly, passing the function code and data
        /// bytes unchanged.
        /// </summary>
        private static void Write(DemoDevice demo, byte function, params byte[] data)
        {
            GarvizaProtocol.Request(demo, 250, function, data, 0);
        }

        [Fact]
        public void FactoryBuildsLeoRecordWithChannelsAndFields()
        {
            var demo = DemoBus.Device("DemoLeoRecordMemory.txt");
            using (var bus = new DemoBus(demo))
            {
                var device = Build(bus);

                Assert.IsType<LeoRecord>(device);
                Assert.Equal(1, device.Address);
                Assert.Equal(123456, device.SerialNumber);
                Assert.Equal("7.10", device.FirmwareVersion);
                Assert.Equal(new[] { "P1", "T" }, device.Channels.Keys);
                Assert.IsType<TChannel>(device.Channels["T"]);
                Assert.Equal("0.000 - 10.000 bar", device.GetPressureRange());
                Assert.Equal("-20.000 - 80.000 °C", device.GetTempRange());
                Assert.Equal(1.0, device.Channels["P1"].ConfigFields["gain"].ToDouble());
                // P1's zero offset is coefficient 64, not the gain's 65
                Assert.Equal(0.002, device.Channels["P1"].ConfigFields["offset"].ToDouble(), 6);
                // The two fields are checked together as ratio × 4 + filter = 5, which ratio 1
                // with filter 1 satisfies.
                Assert.Equal(5, device.ConfigurationProtocolFields["overSamplingRatio"].ToDouble() * 4 + device.ConfigurationProtocolFields["adaptiveFilter"].ToDouble());
                // The ID begins with the serial number 123456 and continues with more characters,
                // more than 20 in all.
                Assert.StartsWith("12345610271", device.ID);
                Assert.True(device.ID.Length > 20);
                // ConnectedDevice.DeviceInfo lists the channel names joined by " / ".
                Assert.Contains("Channels:P1 / T", new ConnectedDevice { Device = device }.DeviceInfo);

                Assert.True(DeviceFactory.Instance.IsOnline(device, true));
                // The device is online before this request and offline after it, so the request
                // changes what it answers to the factory's check.
                Write(demo, 70, 0, 0, 0, 9);
                Assert.False(DeviceFactory.Instance.IsOnline(device, true));
            }
        }

        [Fact]
        public void DcxWithChannelZeroAndDcxCtdWithTemperatureAreBuilt()
        {
            var dcx = DemoBus.Device("DemoDCX22Memory.txt");
            // Both memories are changed before any bus exists, so the factory sees the changed
            // answers from its first request.
            Write(dcx, 101, 2, 0x3F, 0, 0, 0, 0);
            // A separate DemoDevice over the same file, changed by a different request so that it
            // builds as the CTD type.
            var ctd = DemoBus.Device("DemoDCX22Memory.txt");
            Write(ctd, 49, 5, 0x0A, 8, 20);
            using (var bus = new DemoBus(dcx))
            {
                var device = Build(bus);

                // The changed answers make the factory pick DCX22AA, with the channel keys in
                // exactly the order below.
                Assert.Equal(TypeName.DCX22AA, device.Type);
                Assert.Equal(new[] { "P1-P2", "P1", "P2", "T", "TOB1", "TOB2" }, device.Channels.Keys);
            }
            // A bus of its own, so this build talks only to the ctd device.
            using (var bus = new DemoBus(ctd))
            {
                var device = Build(bus);

                Assert.IsType<DCX_CTD>(device);
                Assert.Equal(new[] { "P1", "P2", "T", "ConTc", "ConRaw" }, device.Channels.Keys);
            }
        }

        [Fact]
        public void DeviceGroupHoldsTheCalculationsOfAllMembers()
        {
            using (var bus = new DemoBus(DemoBus.Device("DemoDCX22Memory.txt")))
            {
                var first = Build(bus);
                // A second build over the same bus gives a second Device with its own
                // Calculations.
                var second = Build(bus);
                first.Calculations.Add(1, "Depth");
                second.Calculations.Add(2, "Level");
                // Written out in full because a bare Devices would resolve to the
                // Garviza.IO.Devices namespace.
                var group = new Garviza.IO.Devices.Types.Devices();

                group.addTransmitter(first);
                group.addTransmitter(second);

                // The group's Calculations gathers the keys of every added transmitter, here 1 and
                // then 2.
                Assert.Equal(new[] { 1, 2 }, group.Calculations.Keys);
            }
        }

        [Fact]
        public void Dv22PPIsBuiltAndSaved()
        {
            // GetTempFileName creates an empty file, which WriteAllLines then fills with the
            // memory lines.
            var memory = Path.GetTempFileName();
            File.WriteAllLines(memory, new[]
            {
                "F48 [] 0C 01 08 14", "F66 [] 03", "F69 [] 00 00 00 2A", "F100 [02] 02 00 00 00 00",
                "F100 [03] 00 00 00 00 00", "F100 [11] 00 00 00 00 00", "F106 [00] 00 00 00 01 00",
                "F106 [01] 0C 02 08 14 00", "F106 [02] 00 00 30 39 00", "F106 [04] 00 00 00 00 00",
                "F106 [09] 01 02 03 00 00", "F106 [0A] 01 02 03 00 00", "F106 [0B] 05 00 00 00 00"
            });
            using (var bus = new DemoBus(new DemoDevice("DV22", memory)))
            {
                var device = Build(bus);

                Assert.IsType<DV22_PP>(device);
                Assert.Equal(12345, device.ConfigurationProtocolFields["pSwitchSN"].ToDouble());
                // the enable-write flag is written back to block 0, which it was read from
                Assert.Equal(0, device.ConfigurationProtocolFields["pSwitchEnableWrite"].Index);

                // A MeasureConfig holding only P1 of the built device, saved as a .cc3 beside the
                // memory file.
                var mc = new MeasureConfig();
                mc.addChannel(device.Channels["P1"]);
                var file = Path.ChangeExtension(memory, ".cc3");
                mc.Settings.Set("SavePath", file);
                // Save writes to the path held in the SavePath setting.
                new CcsMeasurePersistent(mc).Save();

                var reopened = CcsMeasurePersistent.OpenMeasureConfig(file);
                // Reopening must rebuild the device as a DV22_PP, and the one connection must be
                // P1.
                Assert.IsType<DV22_PP>(reopened.MeasureDevices.Single());
                Assert.Equal("P1", reopened.Connections.Single().Name);
            }
        }
    }
}
