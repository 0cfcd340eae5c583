using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// A serial port on the bus. The port is open while at least one sender holds it, so a search
    /// closing its use does not close a port that a running measurement still holds.
    /// </summary>
    public class SerialCommunication : ICommunication
    {
        private readonly SerialPort _port;
        private readonly HashSet<object> _senders = new HashSet<object>();
        private readonly Dictionary<string, object> _config = new Dictionary<string, object>();

        public SerialCommunication(SerialPort port)
        {
            _port = port;
            _config["baudrate"] = port.BaudRate;
            _config["readtimeout"] = port.ReadTimeout;
            _config["writetimeout"] = port.WriteTimeout;
        }

        public string Name => _port.PortName;

        public object Interface => _port;

        public void open(object sender)
        {
            lock (_senders)
            {
                _senders.Add(sender);
                if (!_port.IsOpen)
                {
                    _port.Open();
                }
            }
        }

        public void close(object sender)
        {
            lock (_senders)
            {
                _senders.Remove(sender);
                if (_senders.Count == 0 && _port.IsOpen)
                {
                    _port.Close();
                }
            }
        }

        public void setConfig(Dictionary<string, object> config)
        {
            foreach (var entry in config)
            {
                setConfig(entry.Key, entry.Value);
            }
        }

        public bool setConfig(string key, object value)
        {
            switch (key)
            {
                case "baudrate":
                    _port.BaudRate = Convert.ToInt32(value);
                    break;
                case "readtimeout":
                    _port.ReadTimeout = Convert.ToInt32(value);
                    break;
                case "writetimeout":
                    _port.WriteTimeout = Convert.ToInt32(value);
                    break;
                default:
                    return false;
            }
            _config[key] = value;
            return true;
        }

        public Dictionary<string, object> getConfigCopy()
        {
            return new Dictionary<string, object>(_config);
        }

        public void write(byte[] buffer, int offset, int count)
        {
            _port.Write(buffer, offset, count);
        }

        public int read(byte[] buffer, int offset, int count)
        {
            return _port.Read(buffer, offset, count);
        }

        public void discardInBuffer()
        {
            _port.DiscardInBuffer();
        }
    }
}
