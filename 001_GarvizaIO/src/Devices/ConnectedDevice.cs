/*
 * Holds display fields for one connected device and builds a multi-line summary text from the
 * wrapped Device, or a placeholder while no Device is set.
 */
using System;
using System.Collections.Generic;

namespace Garviza.IO.Devices
{
    public class ConnectedDevice
    {
        public Device Device { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string Range { get; set; }
        public string Address { get; set; }
        public string Connection { get; set; }
        public List<string> CurrentValues { get; set; }


        public string DeviceInfo
        {
            get
            {
                if (Device is null) return "Searching for devices...";
                // The summary reads only from Device, not from this class's own Name, DeviceId or
                // Address properties. Channels shows just the keys of Device.Channels, joined by "
                // / ".
                return $"Name: {Device.Name}" + Environment.NewLine
                       + $"DeviceId: {Device.DeviceId}" + Environment.NewLine
                       + $"ConnectedPort: {Device.ComName} with address {Device.Address}" + Environment.NewLine
                       + $"Channels:{string.Join(" / ", Device.Channels.Keys)}" + Environment.NewLine
                       + $"ID: {Device.ID}";

            }
        }
    }
}
