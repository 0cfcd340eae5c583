using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// The bus reached through a TCP connection ("ip:port"), for example a serial server. The
    /// connection is made on the first open and dropped when the last sender closes.
    /// </summary>
    public class TcpCommunication : ICommunication
    {
        private readonly DnsEndPoint _endPoint;
        private readonly HashSet<object> _senders = new HashSet<object>();
        private readonly Dictionary<string, object> _config = new Dictionary<string, object>();
        private TcpClient _client;
        private NetworkStream _stream;

        public TcpCommunication(string ip, int port)
        {
            _endPoint = new DnsEndPoint(ip, port);
            _config["readtimeout"] = 5000;
            _config["writetimeout"] = 5000;
        }

        public string Name => _endPoint.Host + ":" + _endPoint.Port;

        public object Interface => _endPoint;

        public void open(object sender)
        {
            lock (_senders)
            {
                if (_client == null)
                {
                    var client = new TcpClient();
                    client.Connect(_endPoint.Host, _endPoint.Port);
                    _client = client;
                    _stream = client.GetStream();
                    _stream.ReadTimeout = Convert.ToInt32(_config["readtimeout"]);
                    _stream.WriteTimeout = Convert.ToInt32(_config["writetimeout"]);
                }
                _senders.Add(sender);
            }
        }

        public void close(object sender)
        {
            lock (_senders)
            {
                _senders.Remove(sender);
                if (_senders.Count == 0 && _client != null)
                {
                    _client.Close();
                    _client = null;
                    _stream = null;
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
            if (key != "readtimeout" && key != "writetimeout")
            {
                return false;
            }
            _config[key] = value;
            if (_stream != null)
            {
                _stream.ReadTimeout = Convert.ToInt32(_config["readtimeout"]);
                _stream.WriteTimeout = Convert.ToInt32(_config["writetimeout"]);
            }
            return true;
        }

        public Dictionary<string, object> getConfigCopy()
        {
            return new Dictionary<string, object>(_config);
        }

        public void write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public int read(byte[] buffer, int offset, int count)
        {
            try
            {
                var n = _stream.Read(buffer, offset, count);
                if (n == 0)
                {
                    throw new IOException(Name + " closed the connection");
                }
                return n;
            }
            catch (IOException ex) when (ex.InnerException is SocketException se &&
                (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
            {
                throw new TimeoutException("No answer on " + Name, ex);
            }
        }

        public void discardInBuffer()
        {
            var buffer = new byte[256];
            while (_stream.DataAvailable)
            {
                _stream.Read(buffer, 0, buffer.Length);
            }
        }
    }
}
