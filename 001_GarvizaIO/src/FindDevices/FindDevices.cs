/*
 * Coordinates device searches over serial ports. Each round marks its ports as searched in the
 * user system's PortSearchStates, orders them by ComPortPriority and keeps one IFindDevicesOnPort
 * per port name, which later rounds reuse. Each per-port searcher reports through
 * OnSearchCompletedOnPort into ReactOnFinishedSearch, which stores devices in the shared
 * ConnectedDevices dictionary and raises the per-port events. The overall found and not-found
 * events fire once no searcher is still searching, or right away in single-device mode. Flags
 * reset at the start of each round guard them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Garviza.IO.Devices;
using Garviza.IO.UserSystem;

namespace Garviza.IO.FindDevices
{
    public class FindDevices : IFindDevices
    {
        public event EventHandler SearchedAndNoDeviceFound;
        public event EventHandler SearchedAndDeviceFound;
        public event Action<string, State> PortStateChanged;
        public event Action<string, List<string>> FoundDevicesOnPort;

        /// <summary>
        /// Keyed by port name. Entries are only added, never removed, so a port's searcher and its
        /// attached handler live as long as this object.
        /// </summary>
        private readonly Dictionary<string, IFindDevicesOnPort> _findDevicesOnPort;

        /// <summary>
        /// The user system passed in is cast with "as", so only a WindowsPCUserSystem gives this
        /// field a value.
        /// </summary>
        private readonly WindowsPCUserSystem _userSystem;

        // Argument Variables
        private bool _areMultipleDevicesAllowed;

        // Send the Device Found/NotFound event only one time
        private bool _deviceFoundEventFired;
        private bool _noDeviceFoundEventFired;
        private readonly object _deviceFoundEventFiredLock = new object();

        public FindDevices(IUserSystem userSystem)
        {
            _userSystem = userSystem as WindowsPCUserSystem;
            _findDevicesOnPort = new Dictionary<string, IFindDevicesOnPort>();
        }

        public void StartSearchForConnectedDevices(string portName)
        {
            // A search on one named port always allows several devices, so finding one never stops
            // other ports.
            _areMultipleDevicesAllowed = true;
            // Only this port's earlier results are dropped, and results from other ports stay.
            // ConcurrentDictionary allows TryRemove while it is being enumerated.
            foreach (var device in _userSystem.ConnectedDevices.Where(x=>x.Value.ComName == portName ))
            {
                _userSystem.ConnectedDevices.TryRemove(device.Key, out var item);
            }

            var portsToSearchOn = new List<string> { portName };
            StartSearchOnPorts(portsToSearchOn);
        }

        public void StartSearchForConnectedDevices(bool areMultipleDevicesAllowed)
        {
            _areMultipleDevicesAllowed = areMultipleDevicesAllowed;
            // A full search starts from an empty dictionary, discarding all earlier results.
            _userSystem.ConnectedDevices = new ConcurrentDictionary<string, Device>();

            var currentPortNames = new List<string>();
            // Only ports whose search state is true are searched again. StartSearchOnPorts then
            // sets those states to true again.
            var portNamesWithChannels = _userSystem.PortSearchStates
                .Where(portState => portState.Value)
                .Select(portState => portState.Key)
                .ToList();
            
            currentPortNames.AddRange(portNamesWithChannels);

            StartSearchOnPorts(currentPortNames);
        }

        private void StartSearchOnPorts(IReadOnlyCollection<string> portNames)
        {
            lock (_deviceFoundEventFiredLock)
            {
                // Reset once per round so that SearchedAndDeviceFound and SearchedAndNoDeviceFound
                // each fire at most once per round.
                _deviceFoundEventFired = false;
                _noDeviceFoundEventFired = false;
            }
            foreach (var portName in portNames)
            {
                if (_userSystem.PortSearchStates.ContainsKey(portName))
                    _userSystem.PortSearchStates[portName] = true;
                else
                    _userSystem.PortSearchStates.Add(portName, true);
            }

            // SortWithPriority also filters. A port that is not in ComPortPriority is dropped from
            // the round, and if none remain the not-found event fires at once.
            portNames = SortWithPriority(portNames);
            if (portNames.Count == 0)
            {
                SearchedAndNoDeviceFound?.Invoke(this, EventArgs.Empty);
            }

            foreach (string portName in portNames)
            {
                // An existing searcher is reused. A new one starts searching once the handler
                // below is attached.
                if (_findDevicesOnPort.ContainsKey(portName))
                {
                    _findDevicesOnPort[portName].RestartSearchOnPortIfNeeded();
                }
                else
                {
                    lock (_findDevicesOnPort) _findDevicesOnPort.Add(portName, new FindDevicesOnPort(portName));
                    _findDevicesOnPort[portName].OnSearchCompletedOnPort +=
                        (state, devices) => ReactOnFinishedSearch((State)state, (List<Device>)devices, portName);
                    _findDevicesOnPort[portName].RestartSearchOnPortIfNeeded();
                }
            }
        }

        private IReadOnlyCollection<string> SortWithPriority(IReadOnlyCollection<string> portNames)
        {
            // The result follows the order of ComPortPriority, not the order of the input. A port
            // listed twice there appears twice in the result.
            var portsWithPriority = new List<string>(portNames.Count);

            foreach (var portPriority in _userSystem.ComPortPriority)
            {
                if (portNames.Contains(portPriority.PortName))
                {
                    portsWithPriority.Add(portPriority.PortName);
                }
            }

            return portsWithPriority;
        }

        private void ReactOnFinishedSearch(State state, IReadOnlyCollection<Device> newDevices,
            string portName)
        {
            // In single-device mode, the first port that reports devices stops every other port
            // that is still searching.
            if (!_areMultipleDevicesAllowed && newDevices.Any())
            {
                StopSearchingOnOtherPorts();
            }

            foreach (var device in newDevices)
            {
                // The key joins class, group and serial with dots, so distinct devices never share
                // it. TryAdd keeps the first device stored under a key.
                _userSystem.ConnectedDevices.TryAdd(device.DeviceClass.ToString() + "." + device.DeviceGroup.ToString() + "." + device.SerialNumber.ToString(), device);
                // When several devices arrive in one batch, the last device's ComName wins.
                _userSystem.LastKnownWorkingPort = device.ComName;
            }

            // This fires on every completion, even with an empty list. Each entry is "class.group"
            // without the serial.
            FoundDevicesOnPort?.Invoke(portName,
                newDevices.Select(x => $"{x.DeviceClass}.{x.DeviceGroup}").ToList());

            PortStateChanged?.Invoke(portName, state);
            // In single-device mode, success is reported without waiting for other ports to
            // finish. The flag lets only the first such report through.
            if (!_areMultipleDevicesAllowed && newDevices.Any())
            {
                // Mehrfach benachrichtigung das Gerät gefunden wurde verhindern
                lock (_deviceFoundEventFiredLock)
                {
                    if (_deviceFoundEventFired) return;
                    _deviceFoundEventFired = true;
                }

                SearchedAndDeviceFound?.Invoke(this, EventArgs.Empty);
                
            }

            
            // This method runs once per port completion, possibly on different threads. Only the
            // callback that sees no port still searching reports the overall outcome, and of
            // several such callbacks only the first.
            var everyPortIsFinished = true;
            lock (_findDevicesOnPort)
            {
                foreach (var port in _findDevicesOnPort)
                {
                    // The searchers' states are read inside the lock, which also guards the Add in
                    // StartSearchOnPorts.
                    if (port.Value.IsSearchingOnPort)
                    {
                        everyPortIsFinished = false;
                    }
                }
            }

            if (!everyPortIsFinished) return;

            
            // The count covers devices from all ports in this round, not only this port's batch.
            if (_userSystem.ConnectedDevices.Count > 0)
            {
                // Mehrfach benachrichtigung das Gerät gefunden wurde verhindern
                lock (_deviceFoundEventFiredLock)
                {
                    if (_deviceFoundEventFired) return;
                    _deviceFoundEventFired = true;
                }

                SearchedAndDeviceFound?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                lock (_deviceFoundEventFiredLock)
                {
                    // This flag is separate from the found flag. Both outcomes can therefore each
                    // fire once in the same round if results change between callbacks.
                    if (_noDeviceFoundEventFired) return;
                    _noDeviceFoundEventFired = true;
                }

                SearchedAndNoDeviceFound?.Invoke(this, EventArgs.Empty);
            }
        }

        private void StopSearchingOnOtherPorts()
        {
            foreach (var port in _findDevicesOnPort)
            {
                if (port.Value.IsSearchingOnPort)
                {
                    port.Value.StopSearchOnPort();
                }
            }
        }

        public void StopSearchForConnectedDevicesOnPort(string comPortName)
        {
            // The Dictionary indexer throws KeyNotFoundException for a port that no round has
            // searched yet.
            _findDevicesOnPort[comPortName].StopSearchOnPort();
        }

        ~FindDevices()
        {
            _userSystem.ClosePortHandler();
        }
    }
}
