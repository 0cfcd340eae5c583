using System.Collections.Generic;

namespace MitaTix.Shared.Entities.Communication
{
    /// <summary>
    /// A port to the bus: a serial port, a TCP connection or the demo device. Garviza.IO's
    /// ICommunication extends it, so one set of port classes serves every caller.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>The port name ("COM3", "/dev/ttyUSB0") or "ip:port".</summary>
        string Name { get; }

        /// <summary>The underlying port object (a System.IO.Ports.SerialPort for serial ports).</summary>
        object Interface { get; }

        /// <summary>Opens the port for a sender; open and close are counted per sender.</summary>
        void open(object sender);

        void close(object sender);

        void setConfig(Dictionary<string, object> config);

        bool setConfig(string key, object value);

        Dictionary<string, object> getConfigCopy();

        /// <summary>Sends bytes to the bus.</summary>
        void write(byte[] buffer, int offset, int count);

        /// <summary>Reads up to count bytes; throws TimeoutException when nothing arrives in time.</summary>
        int read(byte[] buffer, int offset, int count);

        /// <summary>Drops bytes still waiting from an earlier exchange.</summary>
        void discardInBuffer();
    }
}
