/*
 * Simulates a per-port device search for tests. It uses the same Stateless-driven search flow but
 * returns fixed devices instead of talking to hardware. The constructor fires Search at once.
 * Entering Searching starts a task that waits a pseudo-random time and then builds devices from an
 * address string. Devices appear only for one port name. The task's continuation fires Found or
 * NoFound. Entering DeviceFound, NoDeviceFound or Stopping raises OnSearchCompletedOnPort with the
 * state and the stored device list, which FindDevices subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garviza.IO.Devices;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types;
using Garviza.IO.Util;
using Stateless;

namespace Garviza.IO.FindDevices
{
    public class FindDevicesOnPortMock : IFindDevicesOnPort
    {
        private readonly string _comPortName;
        /// <summary>
        /// True only while in Searching. Init and the three result states all count as not
        /// searching.
        /// </summary>
        public bool IsSearchingOnPort => _stateMachine.IsInState(State.Searching);
        private List<Device> _devicesOnThisPort;

        private readonly StateMachine<State, Trigger> _stateMachine;

        private CancellationTokenSource _taskCancellationToken;

        private readonly FindDeviceOnPort _findDeviceOnPort;
        private string _addresses = "253,250";

        public event Action<object, object> OnSearchCompletedOnPort;

        public FindDevicesOnPortMock(string comPortName)
        {
            _comPortName = comPortName;
            _devicesOnThisPort = new List<Device>();
            _findDeviceOnPort = new FindDeviceOnPort(this);
            _stateMachine = InitalizePortSearchStateMachine();
            // The search starts during construction, before any handler can be attached to
            // OnSearchCompletedOnPort.
            _stateMachine.Fire(Trigger.Search);
        }

        public void RestartSearchOnPortIfNeeded()
        {
            // Searching has no Search transition, and Stateless throws on an unpermitted trigger,
            // so a search that is already running is left alone.
            if (!_stateMachine.IsInState(State.Searching))
            {
                _stateMachine.Fire(Trigger.Search);
            }
        }

        public void StopSearchOnPort()
        {
            // Stopping does not permit Stopp, so a repeated stop would otherwise throw.
            if (!_stateMachine.IsInState(State.Stopping))
            {
                _stateMachine.Fire(Trigger.Stopp);
            }
        }

        private StateMachine<State, Trigger> InitalizePortSearchStateMachine()
        {
            var sm = new StateMachine<State, Trigger>(State.Init);

            sm.Configure(State.Init)
                .Permit(Trigger.Search, State.Searching)
                .Permit(Trigger.Stopp, State.Stopping);
            sm.Configure(State.Searching)
                .OnEntry(StartSearch)
                .Permit(Trigger.Stopp, State.Stopping)
                .Permit(Trigger.Found, State.DeviceFound)
                .Permit(Trigger.NoFound, State.NoDeviceFound);
            // The two entry actions run in order: cancel the running task, then report Stopping
            // with the current list. Found and NoFound are ignored here, so a task that finishes
            // after a stop does not throw.
            sm.Configure(State.Stopping)
                .OnEntry(StopSearch)
                .OnEntry(() => CompleteSearch(State.Stopping))
                .Permit(Trigger.Search, State.Searching)
                .Ignore(Trigger.Found)
                .Ignore(Trigger.NoFound);
            sm.Configure(State.DeviceFound)
                .OnEntry(() => CompleteSearch(State.DeviceFound)) // Do not use TransitionState here because then the dictionary can be cleared up when not needed anymore
                .Permit(Trigger.Stopp, State.Stopping)
                .Permit(Trigger.Search, State.Searching);
            sm.Configure(State.NoDeviceFound)
                .OnEntry(() => CompleteSearch(State.NoDeviceFound)) // Do not use TransitionState here because then the dictionary can be cleared up when not needed anymore
                .Permit(Trigger.Stopp, State.Stopping)
                .Permit(Trigger.Search, State.Searching);
            return sm;
        }

        private void StartSearch()
        {
            // Each search gets a new source, so a cancel from an earlier stop does not end this
            // one.
            _taskCancellationToken = new CancellationTokenSource();

            Func<List<Device>> findDevices = () => FindDevicesTask(_comPortName, _addresses,
                _taskCancellationToken);
            try
            {
                var task1 = new Task<List<Device>>(() => findDevices());
                // The continuation turns the task's result into a Found or NoFound trigger (a
                // faulted task into NoFound). It runs on a pool thread, not on the thread that
                // started the search.
                task1.ContinueWith(t => GetDevicesWhenSearchCompleted(t.IsFaulted ? null : t.Result));
                // The continuation is attached before Start, so it runs however fast the task
                // finishes.
                task1.Start();
            }
            catch (Exception ex)
            {
            }
        }

        private void StopSearch()
        {
            _taskCancellationToken.Cancel();
        }

        private void CompleteSearch(State state)
        {
            OnSearchCompletedOnPort?.Invoke(state, _devicesOnThisPort);
        }

        private void GetDevicesWhenSearchCompleted(List<Device> devices)
        {
            // A non-empty result replaces the stored list. An empty or failed result keeps the
            // previous list, which CompleteSearch then reports with NoDeviceFound. That list
            // starts out empty.
            if (devices != null && devices.Count > 0)
            {
                _devicesOnThisPort = devices;
                _stateMachine.Fire(Trigger.Found);
            }
            else
            {
                _stateMachine.Fire(Trigger.NoFound);
            }
        }

        private List<Device> FindDevicesTask(string comPortName, string addresses,
            CancellationTokenSource ct)
        {
            List<byte[]> deviceAddresses;
            var foundDevices = new List<Device>();

            if (addresses == "Auto")
            {
                // Example: with "Auto" on COM12 the single pair has first byte 250. It yields one
                // Lex1, so the count is 1 and Found fires, which reports DeviceFound with that
                // device.
                deviceAddresses = new List<byte[]>{new byte[]{ 250, 250 } };
            }
            else
            {
                deviceAddresses = KUtil.generateFromTo(addresses);
            }

            // The seed comes from the port name, so within one process a given port always waits
            // the same time, between 0 and 9999 ms. The sleep is not cancellable; cancellation is
            // checked only between addresses.
            var rand = new Random(comPortName.GetHashCode());
            Thread.Sleep(rand.Next(10000));
            foreach (var address in deviceAddresses)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }
                List<Device> foundDevicesInRange = FindDeviceRangeMock(comPortName, address[0], address[1], ct);
                // A null or empty result for an address is skipped, so the returned list is never
                // null.
                if (foundDevicesInRange != null && foundDevicesInRange.Count > 0)
                {
                    foundDevices.AddRange(foundDevicesInRange);
                }
            }

            return foundDevices;
        }

        private List<Device> FindDeviceRangeMock(string comPortName, byte b1, byte b2, CancellationTokenSource ct)
        {
            // Every port name except "COM12" finds nothing.
            if (comPortName != "COM12")
            {
                return null;
            }
            // Only the first byte of the pair selects the result. 250 gives a Lex1, 253 gives a
            // K114, and any other value gives nothing.
            switch (b1)
            {
                case 250:
                    return new List<Device>(new []{new Lex1(12, 11, 20, 1, new Dictionary<string, object>())});
                case 253:
                    return new List<Device>(new []{new K114(12, 11, 20, 1, new Dictionary<string, object>())});
            }

            return null;
        }
    }
}
