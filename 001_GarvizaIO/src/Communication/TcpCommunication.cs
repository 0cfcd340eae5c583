/*
 * Carries the bus over a TCP connection. Connect creates the client only when none exists and
 * applies the configured timeouts to its stream. Disconnect closes the client and clears both
 * fields, so the next open connects again. Read turns socket timeouts into TimeoutException, which
 * is what GarvizaProtocol expects. write, read and discardInBuffer need an open connection,
 * because _stream is null otherwise.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// The bus reached through a TCP connection ("ip:port"), for example a serial server. The
    /// connection is made on the first open and dropped when the last sender closes.
    /// </summary>
    public class TcpCommunication : CommunicationBase, ICommunication
    {
        private readonly DnsEndPoint _endPoint;
        private TcpClient _client;
        private NetworkStream _stream;

        public TcpCommunication(string ip, int port)
        {
            _endPoint = new DnsEndPoint(ip, port);
            // These 5000 ms defaults reach the socket only when Connect creates the stream.
            Config["readtimeout"] = 5000;
            Config["writetimeout"] = 5000;
        }

        public string Name => _endPoint.Host + ":" + _endPoint.Port;

        public object Interface => _endPoint;

        protected override void Connect()
        {
            if (_client == null)
            {
                var client = new TcpClient();
                client.Connect(_endPoint.Host, _endPoint.Port);
                // _client is set only after Connect succeeds, so a failed connect leaves it null
                // and the next open tries again.
                _client = client;
                _stream = client.GetStream();
                _stream.ReadTimeout = Convert.ToInt32(Config["readtimeout"]);
                _stream.WriteTimeout = Convert.ToInt32(Config["writetimeout"]);
            }
        }

        protected override void Disconnect()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
                _stream = null;
            }
        }

        public override bool setConfig(string key, object value)
        {
            if (key != "readtimeout" && key != "writetimeout")
            {
                return false;
            }
            Config[key] = value;
            // While connected, both timeouts are applied at once. Otherwise they are applied by
            // the next Connect.
            if (_stream != null)
            {
                _stream.ReadTimeout = Convert.ToInt32(Config["readtimeout"]);
                _stream.WriteTimeout = Convert.ToInt32(Config["writetimeout"]);
            }
            return true;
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
                // A zero-byte read means the remote end closed the connection. Returning 0 would
                // make ReadExactly report a timeout instead.
                if (n == 0)
                {
                    throw new IOException(Name + " closed the connection");
                }
                return n;
            }
            catch (IOException ex) when (ex.InnerException is SocketException se &&
                (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
            {
                // NetworkStream reports a timeout as an IOException wrapping a SocketException.
                // Only TimedOut and WouldBlock are turned into TimeoutException; other IO errors
                // pass through unchanged.
                throw new TimeoutException("No answer on " + Name, ex);
            }
        }

        public void discardInBuffer()
        {
            var buffer = new byte[256];
            // This drains only the bytes already received. Bytes that arrive after the loop ends
            // stay in the stream.
            while (_stream.DataAvailable)
            {
                _stream.Read(buffer, 0, buffer.Length);
            }
        }
    }
}
