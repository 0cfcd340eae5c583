/*
 * Keeps track of the PC's COM ports for device search. A ComPorts list is refreshed whenever
 * ComPortsChangeObserver reports a change, and ComPortsChanged is then raised. The user's per-port
 * search flags are loaded from StoreSettings at construction and written back by
 * StorePortSearchStates. Observation starts in the constructor and ends with ClosePortHandler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Garviza.IO.Communication;
using Garviza.IO.Devices;
using Garviza.IO.FindDevices;
using Garviza.IO.Persistency;

namespace Garviza.IO.UserSystem
{
    public class WindowsPCUserSystem : IUserSystem
    {
        public ConcurrentDictionary<string, Device> ConnectedDevices;
        private Dictionary<string, bool> _portSearchStates;
        private readonly ComPorts _comPorts;

        private ComPortsChangeObserver _comPortChangeObserver;

        private List<ComPortSearchPriority> _comPortPriority;

        public List<ComPorts.Port> ComPorts => _comPorts.Ports();

        private ConcurrentStack<string> ActualData { get; set; }

        public event EventHandler ComPortsChanged;

        /// <summary>
        /// The getter returns a new list sorted by ascending PriorityNumber. Adding or removing
        /// items in it does not change the stored list, but the items themselves are shared.
        /// </summary>
        public List<ComPortSearchPriority> ComPortPriority
        {
            get
            {
                return _comPortPriority.OrderBy(x => x.PriorityNumber).ToList();
            }
            set => _comPortPriority = value;
        }

        public string LastKnownWorkingPort { get; set; }

        public Dictionary<string, bool> PortSearchStates
        {
            get
            {
                // Never returns null: a list is created on first access if none was loaded.
                return _portSearchStates ?? (_portSearchStates = new Dictionary<string, bool>());
            }
        }

        public WindowsPCUserSystem()
        {
            ConnectedDevices = new ConcurrentDictionary<string, Device>();

            ComPortPriority = new List<ComPortSearchPriority>();
            _comPorts = new ComPorts();
            // The port list is filled before observing starts, so ComPorts has content before any
            // change event.
            _comPorts.Update();
            _portSearchStates = LoadStoredPortSearchStates();

            StartSearchForPortChanges();
        }

        private Dictionary<string, bool> LoadStoredPortSearchStates()
        {
            // A missing or unreadable store gives an empty map instead of null.
            return StoreSettings.LoadStoredPortSearchStates() ?? new Dictionary<string, bool>();
        }

        /// <summary>
        /// Triggered on closure of the host application; saves user-defined port search preferences for the next session
        /// </summary>
        public void StorePortSearchStates()
        {
            StoreSettings.StorePortSearchStates(PortSearchStates);
        }

        public void ClosePortHandler()
        {
            _comPortChangeObserver?.Close();
        }

        private void StartSearchForPortChanges()
        {
            _comPortChangeObserver = new ComPortsChangeObserver(OnComPortsChanged);
        }

        /// <summary>
        /// The 200 ms wait and the refresh run on the observer's callback thread before subscribers
        /// are told, so ComPortsChanged handlers see the refreshed list.
        /// </summary>
        private void OnComPortsChanged(object sender, EventArgs e)
        {
            System.Threading.Thread.Sleep(200);
            _comPorts.Update();
            TriggerComPortsChangedEvent();
        }

        private void TriggerComPortsChangedEvent()
        {
            ComPortsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// One entry of the user's port search order. A lower PriorityNumber comes first in
    /// ComPortPriority.
    /// </summary>
    public class ComPortSearchPriority
    {
        public int PriorityNumber;
        public string PortName;
        public bool HasToBeSearched;
    }
}
