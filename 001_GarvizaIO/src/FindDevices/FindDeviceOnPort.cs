/*
 * Scans one inclusive address range on one port and collects each device that DeviceFactory
 * returns for an address. The port is opened for the owner first and closed in a finally block, so
 * a failure still releases it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Garviza.IO.Communication;
using Garviza.IO.Devices;

namespace Garviza.IO.FindDevices
{
    /// <summary>
    /// Asks one address range on one port for devices. The port stays open for the owner while
    /// the range is asked.
    /// </summary>
    public class FindDeviceOnPort
    {
        private readonly IFindDevicesOnPort _owner;

        public FindDeviceOnPort(IFindDevicesOnPort owner)
        {
            _owner = owner;
        }

        public List<Device> FindDevices(string portName, byte from, byte to, CancellationToken ct)
        {
            var found = new List<Device>();
            var con = CommunicationManager.Instance.GetKpProtocol(portName);
            con.Com.open(_owner);
            try
            {
                // The bounds are sorted, so from 253 to 250 asks 250 to 253. The int counter lets
                // a range end at 255 without wrapping a byte. On cancellation the devices found so
                // far are returned.
                for (int address = Math.Min(from, to); address <= Math.Max(from, to) && !ct.IsCancellationRequested; address++)
                {
                    var device = DeviceFactory.Instance.CreateTransmitter(con, con.Com.getConfigCopy(), (byte)address);
                    // null means nothing answered at this address.
                    if (device != null)
                    {
                        found.Add(device);
                    }
                }
            }
            finally
            {
                con.Com.close(_owner);
            }
            return found;
        }
    }
}
