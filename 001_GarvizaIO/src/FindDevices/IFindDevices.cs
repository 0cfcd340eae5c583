/*
 * Declares the contracts for searching ports: IFindDevices for a whole user system, which reports
 * through events, and IFindDevicesOnPort for a single port. It also declares the State and Trigger
 * values that drive the per-port state machine.
 */
using System;
using System.Collections.Generic;

namespace Garviza.IO.FindDevices
{
    /// <summary>Searches the ports of a user system for devices.</summary>
    public interface IFindDevices
    {
        event EventHandler SearchedAndNoDeviceFound;
        event EventHandler SearchedAndDeviceFound;
        event Action<string, State> PortStateChanged;
        event Action<string, List<string>> FoundDevicesOnPort;
        void StartSearchForConnectedDevices(bool areMultipleDevicesAllowed);
        void StartSearchForConnectedDevices(string portName);
        void StopSearchForConnectedDevicesOnPort(string comPortName);
    }

    /// <summary>
    /// The search on one port. OnSearchCompletedOnPort is raised with (State, List&lt;Device&gt;).
    /// </summary>
    public interface IFindDevicesOnPort
    {
        bool IsSearchingOnPort { get; }
        void RestartSearchOnPortIfNeeded();
        void StopSearchOnPort();
        event Action<object, object> OnSearchCompletedOnPort;
    }

    /// <summary>
    /// Stopping, DeviceFound and NoDeviceFound are each reported through OnSearchCompletedOnPort.
    /// </summary>
    public enum State
    {
        Init,
        Searching,
        Stopping,
        DeviceFound,
        NoDeviceFound
    }

    /// <summary>
    /// Found and NoFound come from the finished scan; Search and Stopp come from callers.
    /// </summary>
    public enum Trigger
    {
        Search,
        Stopp,
        Found,
        NoFound
    }
}
