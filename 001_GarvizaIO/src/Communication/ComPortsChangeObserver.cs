using System;
using System.Management;
using Garviza.IO.Util;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// Raises onChanged (debounced) when a device is plugged in or removed, through a WMI watcher.
    /// Where WMI is missing (not Windows) no event is raised.
    /// </summary>
    public class ComPortsChangeObserver
    {
        private readonly ManagementEventWatcher _watcher;

        public ComPortsChangeObserver(EventHandler onChanged)
        {
            try
            {
                _watcher = new ManagementEventWatcher(
                    new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3"));
                _watcher.EventArrived += new FilterEventHandler(1000, onChanged).OnDelay;
                _watcher.Start();
            }
            catch (Exception)
            {
                _watcher = null;
            }
        }

        public void Close()
        {
            try
            {
                _watcher?.Stop();
                _watcher?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
