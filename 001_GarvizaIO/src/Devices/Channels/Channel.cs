using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Garviza.IO.Communication;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Measurement.OldMeasurement;
using Garviza.IO.Util;

namespace Garviza.IO.Devices.Channels
{
    /// <summary>
    /// One measuring channel of a device. Its name follows from its number (0..5 are CH0, P1, P2,
    /// T, TOB1, TOB2), unless the device gives the number an alternative name. A number with no
    /// name of its own takes the alternative name saved files use (6 is P1 Min), so a channel
    /// recovered on a plain device keeps it. Its value is read with F73.
    /// </summary>
    public class Channel : IConnection
    {
        private static readonly Dictionary<int, string> ChannelNames = new Dictionary<int, string>
        {
            {0, "CH0"}, {1, "P1"}, {2, "P2"}, {3, "T"}, {4, "TOB1"}, {5, "TOB2"}, {8, "P1Min"}, {9, "P1Max"},
            {10, "ConTc"}, {11, "ConRaw"}, {12, "Switch 1"}, {13, "Switch 2"}, {14, "Analog 1"}, {15, "Analog 2"}
        };

        // alternative names the devices give (DCX22AA, LEO P10, ...), read back from saved files
        private static readonly Dictionary<string, int> AlternativeNames = new Dictionary<string, int>
        {
            {"P1-P2", 0}, {"P1 Min", 6}, {"P1 Max", 7}
        };

        public Channel() : this(null)
        {
        }

        public Channel(Device trans)
        {
            Trans = trans;
            Unit = "";
            Settings = new Settings();
            ConfigFields = new Dictionary<string, ProtocolField>();
            ConfigFieldList = new List<DictionaryEntry>();
        }

        public string Name => channelNrToStr(Number, Trans);

        public int Number { get; set; }

        public string Unit { get; set; }

        public Settings Settings { get; set; }

        [XmlIgnore]
        public Dictionary<string, ProtocolField> ConfigFields { get; set; }

        // ConfigFields for serializing
        public List<DictionaryEntry> ConfigFieldList { get; set; }

        [XmlIgnore]
        public Device Trans { get; set; }

        [XmlIgnore]
        public IDevice MeasureDevice => Trans;

        [XmlIgnore]
        public ICommunication Connection => Trans?.GarvizaCom?.Com;

        /// <summary>Reads the current value (F73); null when the device has none.</summary>
        public MeasureData Measure()
        {
            var value = Trans.GarvizaCom.F73(Trans.Address, (byte)Number);
            return double.IsNaN(value) ? null : new MeasureData(DateTime.Now, value);
        }

        /// <summary>The number format, with three decimals unless given.</summary>
        public string getFormat(int decimals)
        {
            return "f" + (decimals < 0 ? 3 : decimals);
        }

        public void prepareToXmlSerialize()
        {
            ConfigFieldList = SerializeFunctions.Inst.DictionarytoList(ConfigFields);
        }

        public void finishXmlDeserialize()
        {
            ConfigFields = new Dictionary<string, ProtocolField>();
            foreach (DictionaryEntry de in ConfigFieldList)
            {
                var field = (ProtocolField)de.Value;
                field.Device = Trans;
                ConfigFields[(string)de.Key] = field;
            }
        }

        public virtual bool isType(Type t)
        {
            return GetType() == t;
        }

        public static int ChannelNameToNr(string name)
        {
            if (AlternativeNames.TryGetValue(name, out var nr))
            {
                return nr;
            }
            foreach (var entry in ChannelNames.Where(entry => entry.Value == name))
            {
                return entry.Key;
            }
            return name.StartsWith("CH") && int.TryParse(name.Substring(2), out nr) ? nr : -1;
        }

        public static string channelNrToStr(int nr, Device d)
        {
            if (d?.AlternativeChannelNames != null && d.AlternativeChannelNames.TryGetValue(nr, out var name))
            {
                return name;
            }
            return ChannelNames.TryGetValue(nr, out name) ? name : AlternativeNames.FirstOrDefault(e => e.Value == nr).Key ?? "CH" + nr;
        }
    }

    /// <summary>Pressure</summary>
    public class PChannel : Channel
    {
        public PChannel() { }
        public PChannel(Device trans) : base(trans) { }
    }

    /// <summary>Temperature</summary>
    public class TChannel : Channel
    {
        public TChannel() { }
        public TChannel(Device trans) : base(trans) { }
    }

    /// <summary>Switch output</summary>
    public class SChannel : Channel
    {
        public SChannel() { }
        public SChannel(Device trans) : base(trans) { }
    }

    /// <summary>Calculated channel</summary>
    public class CChannel : Channel
    {
        public CChannel() { }
        public CChannel(Device trans) : base(trans) { }
    }

    /// <summary>Analog output</summary>
    public class AChannel : Channel
    {
        public AChannel() { }
        public AChannel(Device trans) : base(trans) { }
    }

    public class ConductivityChannel : Channel
    {
        public ConductivityChannel() { }
        public ConductivityChannel(Device trans) : base(trans) { }
    }

    public class VoltageChannel : Channel
    {
        public VoltageChannel() { }
        public VoltageChannel(Device trans) : base(trans) { }
    }

    public class CurrentChannel : Channel
    {
        public CurrentChannel() { }
        public CurrentChannel(Device trans) : base(trans) { }
    }

    /// <summary>
    /// The channels of the same name of several devices, shown as one (Types.Devices).
    /// </summary>
    public class ChannelCollection : Channel
    {
        public ChannelCollection() { }

        public ChannelCollection(Device trans) : base(trans)
        {
        }

        public List<Channel> Coll { get; } = new List<Channel>();

        public void addChannel(Channel c)
        {
            Coll.Add(c);
        }

        public void removeChannel(Channel c)
        {
            Coll.Remove(c);
        }

        public override bool isType(Type t)
        {
            return Coll.Any(c => c.isType(t));
        }
    }
}
