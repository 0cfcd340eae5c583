/*
 * Runs a device search on one port under a Stateless state machine. Firing Search enters
 * Searching, whose entry action starts a background scan over every configured address range. When
 * the scan ends it fires Found or NoFound, and each end state raises OnSearchCompletedOnPort with
 * itself and the device list. Stopping cancels the running scan and reports at once, and results
 * that arrive after that are dropped. Any end state can start a new search.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garviza.IO.Devices;
using Garviza.IO.Util;
using Stateless;

namespace Garviza.IO.FindDevices
{
    /// <summary>
    /// Searches one port (a serial port name or "ip:port") for devices at the addresses in
    /// Addresses. The search starts with RestartSearchOnPortIfNeeded, so the caller can attach
    /// OnSearchCompletedOnPort first.
    /// </summary>
    public class FindDevicesOnPort : IFindDevicesOnPort
    {
        /// <summary>The addresses asked on every port, as KUtil.generateFromTo reads them; "Auto" asks 250 only.</summary>
        public static string Addresses { get; set; } = "253,250";

        private readonly string _comPortName;
        private readonly StateMachine<State, Trigger> _stateMachine;
        private readonly FindDeviceOnPort _findDeviceOnPort;
        /// <summary>
        /// Replaced by each search; entering Stopping cancels whichever search is current.
        /// </summary>
        private CancellationTokenSource _taskCancellationToken;
        /// <summary>
        /// Holds the devices of the last completed scan. A stop reports this list, which is then
        /// still the previous result or empty.
        /// </summary>
        private List<Device> _devicesOnThisPort;

        public event Action<object, object> OnSearchCompletedOnPort;

        public bool IsSearchingOnPort => _stateMachine.IsInState(State.Searching);

        public FindDevicesOnPort(string comPortName)
        {
            _comPortName = comPortName;
            _devicesOnThisPort = new List<Device>();
            _findDeviceOnPort = new FindDeviceOnPort(this);
            _stateMachine = new StateMachine<State, Trigger>(State.Init);

            _stateMachine.Configure(State.Init)
                .Permit(Trigger.Search, State.Searching)
                .Permit(Trigger.Stopp, State.Stopping);
            _stateMachine.Configure(State.Searching)
                .OnEntry(StartSearch)
                .Permit(Trigger.Stopp, State.Stopping)
                .Permit(Trigger.Found, State.DeviceFound)
                .Permit(Trigger.NoFound, State.NoDeviceFound);
            // Entry actions run in order, so the scan is cancelled before the stop is reported.
            // Found and NoFound are ignored here, so a scan that finishes after a stop does not
            // make Stateless throw.
            _stateMachine.Configure(State.Stopping)
                .OnEntry(() => _taskCancellationToken?.Cancel())
                .OnEntry(() => CompleteSearch(State.Stopping))
                .Permit(Trigger.Search, State.Searching)
                .Ignore(Trigger.Found)
                .Ignore(Trigger.NoFound);
            _stateMachine.Configure(State.DeviceFound)
                .OnEntry(() => CompleteSearch(State.DeviceFound))
                .Permit(Trigger.Stopp, State.Stopping)
                .Permit(Trigger.Search, State.Searching);
            _stateMachine.Configure(State.NoDeviceFound)
                .OnEntry(() => CompleteSearch(State.NoDeviceFound))
                .Permit(Trigger.Stopp, State.Stopping)
                .Permit(Trigger.Search, State.Searching);
        }

        /// <summary>
        /// Searching does not permit Search, so the state check keeps a second call during a scan
        /// from throwing.
        /// </summary>
        public void RestartSearchOnPortIfNeeded()
        {
            if (!_stateMachine.IsInState(State.Searching))
            {
                _stateMachine.Fire(Trigger.Search);
            }
        }

        /// <summary>
        /// This is also allowed from Init, which then reports Stopping with an empty list. A second
        /// stop is skipped because Stopping has no Stopp transition.
        /// </summary>
        public void StopSearchOnPort()
        {
            if (!_stateMachine.IsInState(State.Stopping))
            {
                _stateMachine.Fire(Trigger.Stopp);
            }
        }

        private void StartSearch()
        {
            // The continuation tests this local source, not the field, so a stopped scan still
            // sees its own cancellation after a new search has replaced the field.
            var cts = new CancellationTokenSource();
            _taskCancellationToken = cts;
            Task.Run(() => FindDevicesTask(cts.Token)).ContinueWith(t =>
            {
                // a failed search found nothing; a stopped one has reported already
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                // Result is read only when the task did not fault, because reading it from a
                // faulted task would throw. A fault is reported as no devices found.
                _devicesOnThisPort = t.IsFaulted ? new List<Device>() : t.Result;
                _stateMachine.Fire(_devicesOnThisPort.Count > 0 ? Trigger.Found : Trigger.NoFound);
            });
        }

        private List<Device> FindDevicesTask(CancellationToken ct)
        {
            // "Auto" becomes the single range 250 to 250; any other text is parsed by
            // KUtil.generateFromTo into from/to pairs.
            var deviceAddresses = Addresses == "Auto"
                ? new List<byte[]> { new byte[] { 250, 250 } }
                : KUtil.generateFromTo(Addresses);
            var foundDevices = new List<Device>();
            foreach (var address in deviceAddresses)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }
                // Ranges are scanned in list order and their devices are appended. A cancellation
                // stops the loop before the next range.
                foundDevices.AddRange(_findDeviceOnPort.FindDevices(_comPortName, address[0], address[1], ct));
            }
            return foundDevices;
        }

        private void CompleteSearch(State state)
        {
            // Passes the state and the list as object, matching the event's Action<object, object>
            // signature.
            OnSearchCompletedOnPort?.Invoke(state, _devicesOnThisPort);
        }
    }
}
