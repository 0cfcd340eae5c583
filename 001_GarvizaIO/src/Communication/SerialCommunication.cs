/*
 * Wraps a SerialPort as a bus port. CommunicationBase counts the senders and calls Connect or
 * Disconnect, which only open or close the port when its state would change. Reads and writes go
 * straight to the port. Config mirrors the baud rate and the two timeouts.
 */
using System;
using System.IO.Ports;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// A serial port on the bus, open while at least one sender holds it.
    /// </summary>
    public class SerialCommunication : CommunicationBase, ICommunication
    {
        private readonly SerialPort _port;

        public SerialCommunication(SerialPort port)
        {
            _port = port;
            // Config starts from the port's own settings, so getConfigCopy shows the port as it
            // was handed in even before any setConfig call.
            Config["baudrate"] = port.BaudRate;
            Config["readtimeout"] = port.ReadTimeout;
            Config["writetimeout"] = port.WriteTimeout;
        }

        public string Name => _port.PortName;

        public object Interface => _port;

        protected override void Connect()
        {
            if (!_port.IsOpen)
            {
                _port.Open();
            }
        }

        protected override void Disconnect()
        {
            if (_port.IsOpen)
            {
                _port.Close();
            }
        }

        /// <summary>
        /// Unknown keys return false and leave Config untouched. For a known key the port is set
        /// first, so if the conversion or the port setter throws, Config keeps its old value.
        /// </summary>
        public override bool setConfig(string key, object value)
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
            Config[key] = value;
            return true;
        }

        public void write(byte[] buffer, int offset, int count)
        {
            _port.Write(buffer, offset, count);
        }

        public int read(byte[] buffer, int offset, int count)
        {
            // SerialPort.Read may return fewer bytes than count, and it throws TimeoutException
            // after ReadTimeout. GarvizaProtocol.ReadExactly loops until the full count has
            // arrived.
            return _port.Read(buffer, offset, count);
        }

        public void discardInBuffer()
        {
            _port.DiscardInBuffer();
        }
    }
}
