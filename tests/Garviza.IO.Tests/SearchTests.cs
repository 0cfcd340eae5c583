/*
 * Runs device searches against a TCP DemoBus serving one or two demo memories. One test drives the
 * full FindDevices search and checks its events and the devices it adds to a WindowsPCUserSystem.
 * The others drive FindDevicesOnPort directly for stop, restart and failure. The address range
 * lives in the static FindDevicesOnPort.Addresses, so each test sets it before searching.
 * Completion is awaited through wait handles with a timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Garviza.IO.Devices;
using Garviza.IO.Devices.Types;
using Garviza.IO.FindDevices;
using Garviza.IO.UserSystem;
using Xunit;

namespace Garviza.IO.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchFindsTwoDevicesAtTwoAddresses()
        {
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt"), DemoBus.Device("DemoDCX22Memory.txt")))
            {
                // The range "1-2" covers the two addresses the bus devices answer on, as the
                // address check below confirms.
                FindDevicesOnPort.Addresses = "1-2";
                // The bus port is given as the only priority entry for the search.
                var userSystem = new WindowsPCUserSystem
                {
                    ComPortPriority = new List<ComPortSearchPriority> { new ComPortSearchPriority { PortName = bus.PortName } }
                };
                var search = new Garviza.IO.FindDevices.FindDevices(userSystem);
                var found = new ManualResetEventSlim();
                List<string> classGroups = null;
                var states = new List<State>();
                // The handlers only record what is reported; found is set when the search as a
                // whole ends with a device.
                search.FoundDevicesOnPort += (port, list) => classGroups = list;
                search.PortStateChanged += (port, state) => states.Add(state);
                search.SearchedAndDeviceFound += (s, e) => found.Set();

                search.StartSearchForConnectedDevices(bus.PortName);

                // Ten seconds bound the search; a false result means SearchedAndDeviceFound never
                // fired.
                Assert.True(found.Wait(10000));
                Assert.Equal(new[] { "10.2", "5.5" }, classGroups);
                // The port reports exactly one state change, DeviceFound, with no intermediate
                // states.
                Assert.Equal(State.DeviceFound, Assert.Single(states));
                // Devices are ordered by address before checking, so the assertions do not depend
                // on the order of ConnectedDevices.
                var devices = userSystem.ConnectedDevices.Values.OrderBy(d => d.Address).ToList();
                Assert.Equal(new byte[] { 1, 2 }, devices.Select(d => d.Address));
                // The memory file decides the device class: the LEO memory gives a LeoRecord, and
                // the DCX22 memory gives a device of type DCX22.
                Assert.IsType<LeoRecord>(devices[0]);
                Assert.Equal(TypeName.DCX22, devices[1].Type);
                Assert.All(devices, d => Assert.Equal(bus.PortName, d.ComName));
                // A port that yielded devices is remembered as LastKnownWorkingPort.
                Assert.Equal(bus.PortName, userSystem.LastKnownWorkingPort);
            }
        }

        [Fact]
        public void StoppedSearchReportsStoppingAndRestarts()
        {
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
            {
                FindDevicesOnPort.Addresses = "1";
                var search = new FindDevicesOnPort(bus.PortName);
                var reports = new List<Tuple<State, List<Device>>>();
                // AutoResetEvent resets after each successful wait, so the second wait needs a
                // fresh completion report.
                var done = new AutoResetEvent(false);
                search.OnSearchCompletedOnPort += (state, devices) =>
                {
                    reports.Add(Tuple.Create((State)state, (List<Device>)devices));
                    done.Set();
                };

                // Stopping right after starting makes the completion report Stopping, and the port
                // must no longer count as searching.
                search.RestartSearchOnPortIfNeeded();
                search.StopSearchOnPort();
                Assert.True(done.WaitOne(5000));
                Assert.Equal(State.Stopping, reports.Last().Item1);
                Assert.False(search.IsSearchingOnPort);

                // A stopped search can be restarted on the same object, and it then finds the
                // single device at address 1.
                search.RestartSearchOnPortIfNeeded();
                Assert.True(done.WaitOne(5000));
                Assert.Equal(State.DeviceFound, reports.Last().Item1);
                Assert.Single(reports.Last().Item2);
            }
        }

        [Fact]
        public void FailedSearchEndsNoDeviceFound()
        {
            // no protocol for an empty port name: the search task fails
            var search = new FindDevicesOnPort("");
            var done = new ManualResetEventSlim();
            object result = null;
            search.OnSearchCompletedOnPort += (state, devices) =>
            {
                result = state;
                done.Set();
            };

            // The failure comes back through the same event as NoDeviceFound rather than as an
            // exception, and the searching flag is cleared.
            search.RestartSearchOnPortIfNeeded();

            Assert.True(done.Wait(5000));
            Assert.Equal(State.NoDeviceFound, result);
            Assert.False(search.IsSearchingOnPort);
        }
    }
}
