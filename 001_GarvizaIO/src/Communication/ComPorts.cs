using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// The serial ports of this machine with their descriptions. Descriptions are the Windows
    /// device names (WMI); where WMI is missing the port name stands for its description.
    /// </summary>
    public class ComPorts
    {
        private List<Port> _ports = new List<Port>();

        public class Port
        {
            public string Name { get; set; }
            public string Description { get; set; }
        }

        public IEnumerable<string> Names => SerialPort.GetPortNames();

        public void Update()
        {
            var descriptions = new Dictionary<string, string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (var entry in searcher.Get())
                    {
                        var text = (string)entry["Name"];
                        var start = text.LastIndexOf("(COM");
                        descriptions[text.Substring(start + 1).TrimEnd(')')] = text;
                    }
                }
            }
            catch (System.Exception)
            {
                // no WMI on this system
            }
            _ports = Names.Distinct().Select(name => new Port
            {
                Name = name,
                Description = descriptions.TryGetValue(name, out var d) ? d : name
            }).ToList();
        }

        public List<Port> Ports()
        {
            return _ports;
        }
    }
}
