using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MitaTix.Shared.Entities.Communication.DemoDevices
{
    /// <summary>
    /// The device of the demo mode: a port that answers bus frames (GarvizaFrame) from a memory
    /// file instead of a device. The file holds one register a line,
    /// "F&lt;function&gt; [&lt;index bytes hex&gt;] &lt;data bytes hex&gt;" ('#' starts a comment), as a
    /// read-memory dump writes it. A read function R with index bytes answers the stored data;
    /// R + 1 with the index bytes and new data stores them (in memory, not in the file) and answers
    /// no data. F66 [newAddress] answers the address (0 only reads it, else the address changes),
    /// F95 [command] (zero) answers no data. The device answers frames to its address (register
    /// F66) and to 250; an unknown register gets the error reply with code 1, a frame with a wrong
    /// CRC or for another address gets no answer.
    /// </summary>
    public class DemoDevice : ICommunication
    {
        private static readonly Regex Line = new Regex(@"^F(\d+)\s*\[([0-9A-Fa-f\s]*)\]\s*([0-9A-Fa-f\s]*)$");

        private readonly Dictionary<int, Dictionary<string, byte[]>> _registers = new Dictionary<int, Dictionary<string, byte[]>>();
        private readonly Dictionary<string, object> _config = new Dictionary<string, object>();
        private readonly Queue<byte> _output = new Queue<byte>();

        public DemoDevice(string name, string memoryFile)
        {
            Name = name;
            var lines = memoryFile == null ? new string[0] : File.ReadAllLines(memoryFile);
            foreach (var text in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var m = Line.Match(text);
                if (!m.Success)
                {
                    throw new FormatException(memoryFile + ": " + text);
                }
                Store(int.Parse(m.Groups[1].Value), Bytes(m.Groups[2].Value), Bytes(m.Groups[3].Value));
            }
        }

        public string Name { get; }

        public object Interface => this;

        private byte Address => Read(66, new byte[0])?[0] ?? 250;

        public void open(object sender)
        {
        }

        public void close(object sender)
        {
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
            _config[key] = value;
            return true;
        }

        public Dictionary<string, object> getConfigCopy()
        {
            return new Dictionary<string, object>(_config);
        }

        public void write(byte[] buffer, int offset, int count)
        {
            var frame = new byte[count];
            Array.Copy(buffer, offset, frame, 0, count);
            lock (_output)
            {
                if (!GarvizaFrame.IsValid(frame, count) || (frame[0] != Address && frame[0] != 250))
                {
                    return;
                }
                var reply = Answer(frame[1], GarvizaFrame.Data(frame, count));
                var answer = reply == null
                    ? GarvizaFrame.Build(Address, (byte)(frame[1] | GarvizaFrame.ErrorFlag), new byte[] { 1 })
                    : GarvizaFrame.Build(Address, frame[1], reply);
                foreach (var b in answer)
                {
                    _output.Enqueue(b);
                }
            }
        }

        public int read(byte[] buffer, int offset, int count)
        {
            lock (_output)
            {
                if (_output.Count == 0)
                {
                    throw new TimeoutException(Name + " did not answer");
                }
                var n = 0;
                for (; n < count && _output.Count > 0; n++)
                {
                    buffer[offset + n] = _output.Dequeue();
                }
                return n;
            }
        }

        public void discardInBuffer()
        {
            lock (_output)
            {
                _output.Clear();
            }
        }

        private byte[] Answer(byte function, byte[] data)
        {
            switch (function)
            {
                case 66:
                    if (data.Length > 0 && data[0] != 0)
                    {
                        Store(66, new byte[0], new[] { data[0] });
                    }
                    return new[] { Address };
                case 95:
                    return new byte[0];
            }
            var value = Read(function, data);
            if (value != null)
            {
                return value;
            }
            // a write: the index bytes of the read function, then the new data
            if (function > 0 && _registers.TryGetValue(function - 1, out var registers))
            {
                var indexLength = registers.Keys.First().Length / 2;
                if (data.Length >= indexLength)
                {
                    Store(function - 1, data.Take(indexLength).ToArray(), data.Skip(indexLength).ToArray());
                    return new byte[0];
                }
            }
            return null;
        }

        private byte[] Read(int function, byte[] index)
        {
            return _registers.TryGetValue(function, out var registers) && registers.TryGetValue(Hex(index), out var value)
                ? value
                : null;
        }

        private void Store(int function, byte[] index, byte[] data)
        {
            if (!_registers.ContainsKey(function))
            {
                _registers[function] = new Dictionary<string, byte[]>();
            }
            _registers[function][Hex(index)] = data;
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private static byte[] Bytes(string hex)
        {
            return hex.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => Convert.ToByte(h, 16)).ToArray();
        }
    }
}
