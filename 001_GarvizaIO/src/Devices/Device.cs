/*
 * Models one transmitter and derives display text from its state. It holds identity numbers
 * (serial, class, group, firmware year and week), a name-keyed channel dictionary, a table of
 * configuration protocol fields and a port configuration dictionary. From these it builds strings
 * such as the firmware version, the pressure and temperature ranges and the port info. Update and
 * UpdateSettings merge data from another Device instance, and subclasses add their own fields
 * through IndividualUpdate. Because XmlSerializer cannot write dictionaries,
 * prepareXmlSerialisation copies them into DictionaryEntry lists before saving, and
 * finishXmlDeserialisation rebuilds the dictionaries, back-references and protocol after loading.
 * Changes to the online state, a new address and a full Update raise TransmitterChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types;
using Garviza.IO.Measurement.OldMeasurement;
using Garviza.IO.Util;
using ProtocolFieldsHelper = Garviza.IO.Devices.Types.ProtocolFieldsHelper;

namespace Garviza.IO.Devices
{
    public class Device : GarvizaDevice, IDevice
    {
        /// <summary>
        /// Shared translator instance; GetPortInfo uses it for the offline text.
        /// </summary>
        internal Translator Translator;
        /// <summary>
        /// Raised with this device as argument when Online actually changes, after SetNewAddress,
        /// and at the end of Update.
        /// </summary>
        public event DeviceDelegate TransmitterChanged;

        #region variables

        //Temporary Settings collector, will be filled at startup. new devices should carry the
        //sensible values from the first device connected
        protected Dictionary<string, object> ComConfig;
        /// <summary>
        /// Created empty by the constructor and exposed only through AlternativeChannelNames here.
        /// </summary>
        protected Dictionary<int, string> alternativeChannelNames;
        /// <summary>
        /// The constructor does not create this, so Calculations returns null until Update copies
        /// another device's reference or a subclass assigns one.
        /// </summary>
        protected Dictionary<int, string> calculations;
        /// <summary>
        /// Port name kept for serialization; ComName falls back to it when there is no live
        /// interface, and finishXmlDeserialisation uses it to look the protocol up again.
        /// </summary>
        protected string _comName;

        /// <summary>
        /// Stays null unless StartupUnits is assigned.
        /// </summary>
        protected List<string> startupUnits;

        /// <summary>
        /// Keyed by channel name. Readonly means the dictionary object is never replaced, only its
        /// contents change, so the instance handed out by Channels stays valid.
        /// </summary>
        protected readonly Dictionary<string, Channel> channels;
        
        protected bool online;

        protected LogEntries log;

        //Just used for calculation
        protected UnitCalculator uc;

        #endregion

        #region properties

        [System.Xml.Serialization.XmlIgnore]
        public GarvizaProtocol Protocol
        {
            get
            {
                return garvizaCom;
            }
            set
            {
                // The type must be exactly GarvizaProtocol, so a derived protocol object is
                // silently ignored and the old one kept. The value must not be null, because
                // GetType on null throws NullReferenceException.
                if (value.GetType() == typeof(GarvizaProtocol))
                {
                    garvizaCom = value;
                }
            }
        }

        //PortInfo for serializing
        public string ComName
        {
            get
            {
                // When garvizaCom is null the whole chain yields null, so a device without a
                // protocol, or with no open interface, reports the stored name.
                if (garvizaCom?.Com.Interface == null)
                {
                    return _comName;
                }
                else
                {
                    return garvizaCom.Com.Name;
                }
            }
            set
            {
                _comName = value;
            }
        }

        //read from the HardwareFunctions/Firmware functions
        public long SerialNumber { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string ID
        {
            get
            {
                // The parts are joined without separators. For example, serial 1234, class 3,
                // group 2, year 17 and week 5 with an empty hash give "123432175". The setter
                // below parses the whole text as one number and stores it as SerialNumber, so
                // feeding this string back sets SerialNumber to 123432175. Text that is not a
                // number is ignored.
                return SerialNumber.ToString() + DeviceClass.ToString() + DeviceGroup.ToString()
                    + DeviceYear.ToString() + DeviceWeek.ToString() + GenerateHash();
            }
            set
            {
                long id;
                if (long.TryParse(value, out id))
                {
                    SerialNumber = id;
                }
            }
        }

        public bool Online
        {
            get
            {
                return online;
            }

            set
            {
                // The event fires only on a real change, so assigning the same value again stays
                // silent.
                if (online != value)
                {
                    online = value;
                    TransmitterChanged?.Invoke(this);
                }
            }
        }

        public int DeviceClass { get; set; }
        public int DeviceGroup { get; set; }
        public int DeviceYear { get; set; }
        public int DeviceWeek { get; set; }

        public double TempIntervalTic { get; set; }

        //specific type of transmitter e.g, T31
        public TypeName Type { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string Name
        {
            get
            {
                // Looked up from TypeNames on every read, so the name follows Type and is never
                // stored.
                return TypeNames.Name[Type];
            }
        }

        //Interface stuff
        //GetAllChannels
        [System.Xml.Serialization.XmlIgnore]
        public List<IConnection> Connections
        {
            get
            {
                // Builds a new list on every call. Each channel must implement IConnection, or
                // Cast throws InvalidCastException while the list is built.
                return channels.Values.Cast<IConnection>().ToList();
            }
        }

        //send all channels, mostly to collect variables for measurement
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, Channel> Channels
        {
            get
            {
                // Returns the live dictionary, so callers that add or remove entries change this
                // device's channels directly.
                return channels;
            }
        }

        //Serialize channels
        public List<DictionaryEntry> ChannelList { get; set; }

        //Settings like Precision, collected from configuration
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, ProtocolFieldsHelper.ProtocolField> ConfigurationProtocolFields { get; protected set; }

        //Serialize ConfigurationProtocolFields
        public List<DictionaryEntry> varList { get; set; }

        public Settings Settings { get; set; }

        //GetDescription
        public List<string> VarGroups { get; set; }
        public List<DictionaryEntry> ComConfigDict { get; set; }
        
        [System.Xml.Serialization.XmlIgnore]
        public string FirmwareVersion
        {
            get
            {
                // No zero padding is applied, so year 17 and week 5 give "17.5" and week 50 gives
                // "17.50".
                return DeviceYear.ToString() + "." + DeviceWeek.ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string DeviceId
        {
            get
            {
                // For example, class 3 and group 2 give "3.2".
                return DeviceClass.ToString() + "." + DeviceGroup.ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, string> Calculations
        {
            get
            {
                return calculations;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, string> AlternativeChannelNames
        {
            get
            {
                return alternativeChannelNames;
            }
        }

        //Direct translation, in CollectChannels
        public virtual List<string> StartupUnits
        {
            get
            {
                // Every read overwrites element 5 with the text of the unitName1 field, so the
                // list needs at least six entries or indexing throws ArgumentOutOfRangeException.
                if (ConfigurationProtocolFields.ContainsKey("unitName1") && startupUnits != null)
                {
                    startupUnits[5] = ConfigurationProtocolFields["unitName1"].ToString();
                }
                return startupUnits;
            }
            set
            {
                startupUnits = value;
            }
        }

        #endregion

        #region initCode

        public Device(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
        {
            // The collections must exist before the setComConfig loop below, because setComConfig
            // writes into ComConfig.
            channels = new Dictionary<string, Channel>();

            ChannelList = new List<DictionaryEntry>();
            ConfigurationProtocolFields = new Dictionary<string, ProtocolFieldsHelper.ProtocolField>();
            varList = new List<DictionaryEntry>();
            alternativeChannelNames = new Dictionary<int, string>();
            VarGroups = new List<string>();
            ComConfig = new Dictionary<string, object>();
            ComConfigDict = new List<DictionaryEntry>();

            uc = UnitCalculator.Instance;
            Translator = Translator.Instance;            

            online = false;

            DeviceYear = dYear;
            DeviceWeek = dWeek;
            DeviceGroup = dGroup;
            DeviceClass = dClass;
            log = LogEntries.Instance;
            Type = TypeName.Unknown;
            TempIntervalTic = 1.0;

            // A null comConfig is accepted and simply leaves ComConfig empty.
            if (comConfig != null)
            {
                foreach (var entry in comConfig)
                {
                    // setComConfig is virtual, so a subclass override runs here before that
                    // subclass's own constructor body has executed.
                    setComConfig(entry.Key, entry.Value);
                }
            }
            Settings = new Settings();
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; it starts with all numbers at zero and an
        /// empty port configuration.
        /// </summary>
        public Device() : this(0, 0, 0, 0, new Dictionary<string, object>()) { }

        public void Update(Device t)
        {
            // Copies values and references from t. ConfigurationProtocolFields, VarGroups and
            // calculations are shared with t afterwards, not duplicated.
            address = t.Address;
            garvizaCom = t.GarvizaCom;

            DeviceClass = t.DeviceClass;
            DeviceGroup = t.DeviceGroup;
            DeviceWeek = t.DeviceWeek;
            DeviceYear = t.DeviceYear;

            TempIntervalTic = t.TempIntervalTic;

            // This can already raise TransmitterChanged once, before the second raise at the end
            // of this method.
            Online = t.Online;
            ConfigurationProtocolFields = t.ConfigurationProtocolFields;
            VarGroups = t.VarGroups;
            calculations = t.Calculations;

            // The subclass hook runs after the base identity fields are copied and before settings
            // and channels are merged.
            IndividualUpdate(t);

            // Settings are merged key by key, so keys that exist only on this device remain.
            foreach (KeyValuePair<string, object> entry in t.Settings.Data)
            {
                Settings.Set(entry.Key, entry.Value);
            }

            // A channel whose name already exists keeps its object and takes over t's settings,
            // config fields, unit and number. A new channel object is adopted from t and its Trans
            // is pointed at this device. Channels missing from t are kept.
            foreach (var channel in t.channels.Values)
            {
                if (channels.ContainsKey(channel.Name))
                {
                    foreach (KeyValuePair<string, object> entry in channel.Settings.Data)
                    {
                        channels[channel.Name].Settings.Set(entry.Key, entry.Value);
                    }
                    channels[channel.Name].ConfigFields = channel.ConfigFields;
                    channels[channel.Name].Unit = channel.Unit;
                    channels[channel.Name].Number = channel.Number;
                }
                else
                {
                    channels.Add(channel.Name, channel);
                    channel.Trans = this;
                }
            }
            TransmitterChanged?.Invoke(this);


        }

        /// <summary>
        /// This function updates the configuration settings of a device which already exists
        /// </summary>
        /// <param name="t"></param>
        public void UpdateSettings(Device t)
        {
            // Only settings are merged here. Unlike Update, it adds no channels, copies no
            // identity fields and raises no event.
            foreach (KeyValuePair<string, object> entry in t.Settings.Data)
            {
                Settings.Set(entry.Key, entry.Value);
            }
            foreach (var channel in t.channels.Values)
            {
                if (channels.ContainsKey(channel.Name))
                {
                    foreach (KeyValuePair<string, object> entry in channel.Settings.Data)
                    {
                        channels[channel.Name].Settings.Set(entry.Key, entry.Value);
                    }
                }
            }
        }
        public virtual void IndividualUpdate(Device t)
        {
        }

        /// <summary>
        /// The default empty hash makes ID consist of the numbers alone unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual string GenerateHash()
        {
            return "";
        }

        #endregion


        #region CommnFunctions

        public void ComPortConfiguration()
        {
            // Pushes the stored port configuration to the port; garvizaCom must already be set.
            garvizaCom.Com.setConfig(ComConfig);
        }

        public void SetNewAddress(byte newAddress)
        {
            //0x66
            garvizaCom.F66(address, newAddress);
            address = newAddress;
            TransmitterChanged?.Invoke(this);
        }

        /// <summary>
        /// Linear search over all channels, returning the first whose Number matches in dictionary
        /// order, or null if none does.
        /// </summary>
        public Channel GetChannelByNr(int nr)
        {
            foreach (var channel in channels.Values)
            {
                if (channel.Number == nr)
                {
                    return channel;
                }
            }

            return null;
        }

        /// <summary>
        /// Empty hook for subclasses that read their configuration over the bus.
        /// </summary>
        public virtual void ReadConfiguration(GarvizaProtocol bus)
        {

        }

        /// <summary>
        /// Empty hook for subclasses that read their settings over the bus.
        /// </summary>
        public virtual void ReadSettings(GarvizaProtocol bus)
        {

        }

        public override string ToString()
        {
            //flexible when Online/Offline list requests new data
            //kind of breaks custom naming
            return this.Name;
        }

        //Returns Address, SerialNumber, PressureRange
        public string GetDetail()
        {
            if (Online)
            {
                // Address, serial number and range are separated by carriage returns for
                // multi-line display.
                return address.ToString() + "\r" + SerialNumber.ToString() + "\r" + GetPressureRange();
            }
            else
            {
                // When offline the pressure range is not computed, and a fixed text takes its
                // place.
                return address.ToString() + "\r" + SerialNumber.ToString() + "\r"
                    + "nicht erreichbar";
            }
        }

        //Gets transmitter type, or defaults to "unknown"
        public string GetTypeDetail()
        {
            // An unknown type also shows DeviceId and FirmwareVersion, so the raw identity numbers
            // stay visible.
            if (Type == TypeName.Unknown)
            {
                //Should be not translated, it is a string for debugging in the Unknown string on the device page
                return TypeNames.Name[TypeName.Unknown] + " ID:" + DeviceId + " SW:" + FirmwareVersion;
            }
            else
            {
                return TypeNames.Name[Type];
            }
        }

        //Returns List of ConfigurationProtocolFields related to "var", used to get temperature measurement ranges of TE01/02 channel
        public List<KeyValuePair<string, ProtocolFieldsHelper.ProtocolField>> GetVarCollection(string var)
        {
            List<KeyValuePair<string, ProtocolFieldsHelper.ProtocolField>> res = new List<KeyValuePair<string, ProtocolFieldsHelper.ProtocolField>>();

            foreach (var entry in ConfigurationProtocolFields)
            {
                // Ordinal, case-sensitive substring match on the key, so "temp" matches both
                // "tempMin" and "maxtemp". A null argument throws ArgumentNullException.
                if (entry.Key.Contains(var))
                {
                    res.Add(entry);
                }
            }
            return res;
        }

        //Gets Pressure range for all channel
        public string GetPressureRange()
        {
            // Sentinels: any real minimum is below MaxValue and any real maximum above MinValue,
            // so the first qualifying channel replaces both.
            double min = double.MaxValue;
            double max = double.MinValue;
            Channel preferredChannel = null;

            // P1, or else P2, only chooses the number format. The range itself spans every
            // pressure channel.
            if (channels.ContainsKey("P1"))
            {
                preferredChannel = channels["P1"];
            }
            else if (channels.ContainsKey("P2"))
            {
                preferredChannel = channels["P2"];
            }

            foreach (var ch in channels.Values)
            {
                // Only pressure channels that have both limits count. For example, P1 at 0..10 and
                // P2 at -1..16 give min -1 and max 16.
                if (ch is PChannel && ch.ConfigFields.ContainsKey("maxValue") && ch.ConfigFields.ContainsKey("minValue"))
                {
                    if (max < ch.ConfigFields["maxValue"].ToDouble())
                    {
                        max = ch.ConfigFields["maxValue"].ToDouble();
                    }
                    if (min > ch.ConfigFields["minValue"].ToDouble())
                    {
                        min = ch.ConfigFields["minValue"].ToDouble();
                    }
                }
            }

            // If no channel qualified, the sentinels are still in place and the fixed unknown text
            // is returned instead of a range.
            if (min != double.MaxValue && max != double.MinValue)
            {
                if (preferredChannel != null)
                {
                    // Both limits are converted by the unit calculator into its selected unit,
                    // formatted with the preferred channel's format and suffixed with that unit's
                    // name.
                    return uc.barToValue(min).ToString(preferredChannel.getFormat(-1))
                      + " - " + uc.barToValue(max).ToString(preferredChannel.getFormat(-1)) + " " + uc.SelectedUnit.Name;
                }
                else
                {
                    // Without P1 or P2 the fallback is three decimals.
                    return uc.barToValue(min).ToString("f3")
                    + " - " + uc.barToValue(max).ToString("f3") + " " + uc.SelectedUnit.Name;
                }
            }
            else
            {
                return "unbekannt";
            }
        }

        //Same method, but returns an array
        public double[] GetPressureRangeValues()
        {
            // Same scan as GetPressureRange, but it returns the unconverted config values as [min,
            // max]. If no channel qualifies, the caller receives double.MaxValue and
            // double.MinValue, not a text.
            double[] res = new double[2];
            res[0] = double.MaxValue;
            res[1] = double.MinValue;

            foreach (var ch in channels.Values)
            {
                if (ch is PChannel && ch.ConfigFields.ContainsKey("maxValue") && ch.ConfigFields.ContainsKey("minValue"))
                {
                    if (res[1] < ch.ConfigFields["maxValue"].ToDouble())
                    {
                        res[1] = ch.ConfigFields["maxValue"].ToDouble();
                    }
                    if (res[0] > ch.ConfigFields["minValue"].ToDouble())
                    {
                        res[0] = ch.ConfigFields["minValue"].ToDouble();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Temperature limits are not unit-converted, always get a °C suffix and are shown with
        /// three decimals.
        /// </summary>
        public string GetTempRange()
        {
            double min = double.MaxValue;
            double max = double.MinValue;

            foreach (var ch in channels.Values)
            {
                if (ch is TChannel && ch.ConfigFields.ContainsKey("maxValue") && ch.ConfigFields.ContainsKey("minValue"))
                {
                    if (max < ch.ConfigFields["maxValue"].ToDouble())
                    {
                        max = ch.ConfigFields["maxValue"].ToDouble();
                    }
                    if (min > ch.ConfigFields["minValue"].ToDouble())
                    {
                        min = ch.ConfigFields["minValue"].ToDouble();
                    }
                }
            }

            if (min != double.MaxValue && max != double.MinValue)
            {
                return min.ToString("f3") + " - " + max.ToString("f3") + " °C";
            }
            else
            {
                return "unbekannt";
            }
        }

        /// <summary>
        /// Returns [min, max] of the temperature channels, with the same sentinels left in place
        /// when none qualifies.
        /// </summary>
        public double[] GetTempRangeValues()
        {
            double[] res = new double[2];
            res[0] = double.MaxValue;
            res[1] = double.MinValue;

            foreach (var ch in channels.Values)
            {
                if (ch is TChannel && ch.ConfigFields.ContainsKey("maxValue") && ch.ConfigFields.ContainsKey("minValue"))
                {
                    if (res[1] < ch.ConfigFields["maxValue"].ToDouble())
                    {
                        res[1] = ch.ConfigFields["maxValue"].ToDouble();
                    }
                    if (res[0] > ch.ConfigFields["minValue"].ToDouble())
                    {
                        res[0] = ch.ConfigFields["minValue"].ToDouble();
                    }
                }
            }
            return res;
        }

        //Gets Port Information from Config Values
        public string GetPortInfo()
        {
            // garvizaCom is used only when Online is true.
            if (Online)
            {
                // The first key follows the port name directly and every pair ends with " / ", so
                // the result has a trailing separator.
                string txt = "com:" + garvizaCom.Com.Name;
                foreach (var value in ComConfig)
                {
                    // A null value prints as an empty string.
                    txt += value.Key + ":" + value.Value?.ToString() + " / ";
                }
                return txt;
            }
            else
            {
                return Translator.translate("offline", "offline");
            }
        }

        //Copy Dictionaries to lists
        public void prepareXmlSerialisation()
        {
            // Must run before saving. The lists are snapshots, so changes made afterwards are not
            // written unless this is called again.
            SerializeFunctions sf = SerializeFunctions.Inst;
            //dictionaries must be prepared....
            ChannelList = sf.DictionarytoList(channels);
            varList = sf.DictionarytoList(ConfigurationProtocolFields);
            ComConfigDict = sf.DictionarytoList(ComConfig);

            foreach (Channel ch in channels.Values)
            {
                ch.prepareToXmlSerialize();
            }
        }

        //Copy Dictionaries back
        public virtual void finishXmlDeserialisation()
        {
            // Resolves the protocol from the port name that the ComName setter stored during
            // loading.
            garvizaCom = CommunicationManager.Instance.GetKpProtocol(_comName);

            // Add throws ArgumentException on a duplicate name, so this must run once, on a
            // freshly loaded device whose dictionaries are still empty.
            foreach (DictionaryEntry de in ChannelList)
            {
                channels.Add((string)de.Key, (Channel)de.Value);
            }
            foreach (var ch in channels.Values)
            {
                ch.Trans = this; //trans wird net serialisiert
                // The back-reference is restored before each channel finishes its own
                // deserialization.
                ch.finishXmlDeserialize();
            }

            foreach (DictionaryEntry d in varList)
            {
                ((ProtocolFieldsHelper.ProtocolField)d.Value).Device = this;
                // Each field's Device back-reference is set before the field goes into the
                // dictionary; a repeated key throws here as well.
                ConfigurationProtocolFields.Add((string)d.Key, (ProtocolFieldsHelper.ProtocolField)d.Value);
            }

            foreach (DictionaryEntry d in ComConfigDict)
            {
                // Goes through setComConfig, so a subclass override also sees the loaded entries.
                setComConfig((string)d.Key, d.Value);
            }
        }

        #endregion

        #region Checks

        //Differs Channel Decription based on Firmwareversion
        protected bool softwareGreaterEqual(int year, int week)
        {
            // Compares year first, then week. For example, 17/5 against 16/50 is true, and 17/5
            // against 17/10 is false.
            if (DeviceYear > year)
            {
                return true;
            }
            else if (DeviceYear == year &&
                  DeviceWeek >= week)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The exact opposite of softwareGreaterEqual for the same year and week.
        /// </summary>
        public bool IsSoftwareSmaller(int year, int week)
        {
            if (DeviceYear < year)
            {
                return true;
            }
            else if (DeviceYear == year &&
                  DeviceWeek < week)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        //Checks if Transmitter has a specific Channel
        public virtual bool hasChannel(System.Type channelType)
        {
            foreach (var channel in channels.Values)
            {
                // Requires an exact type match, so subclasses of channelType do not count. The
                // first matching channel decides the result.
                if (channel.GetType() == channelType)
                {
                    // For an S30 switch channel, the answer follows its switchOutputEnabled flag.
                    if (this is S30 && channel is SChannel &&
                       channel.ConfigFields.ContainsKey("switchOutputEnabled"))
                    {
                        return channel.ConfigFields["switchOutputEnabled"].ToBoolean();
                    }
                    else if (channel is AChannel
                       && channel.ConfigFields.ContainsKey("unit"))
                    {
                        // An analog channel counts only when its unit byte is nonzero; a channel
                        // without a unit field falls through to true.
                        var s = channel.ConfigFields["unit"].ToByte() != 0;
                        return s;
                    }
                    return true;
                }
            }
            return false;
        }

        public virtual bool IsPUnit(Channel c)
        {
            return (c is PChannel);
        }
        public virtual bool IsType(System.Type t)
        {
            // Exact type equality, unlike an "is" test, so derived device classes return false.
            return (GetType() == t);
        }
        public virtual bool IsConductivityChannel(Channel c)
        {
            return c is ConductivityChannel;
        }

        public virtual bool IsVoltageChannel(Channel c)
        {
            if (c is VoltageChannel)
            { return true; }
            return false;
        }

        public virtual bool IsCurrentChannel(Channel c)
        {
            if (c is CurrentChannel)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region specialComFunctionsGeneric

        public virtual void setComConfig(string key, object value)
        {
            // Adds or replaces, so the last value given for a key wins.
            if (ComConfig.ContainsKey(key))
            {
                ComConfig[key] = value;
            }
            else
            {
                ComConfig.Add(key, value);
            }
        }
        public System.Object getComConfig(string key)
        {
            // Returns null for a missing key, which callers cannot tell apart from a stored null.
            if (ComConfig.ContainsKey(key))
            {
                return ComConfig[key];
            }
            else
            {
                return null;
            }
        }

        public bool EqualComConfig(Dictionary<string, Object> config)
        {
            // Subset check: every key in config must exist here with an Equals-equal value, while
            // extra keys here are ignored and an empty config gives true. Boxed values of
            // different types, such as int 9600 and long 9600, are not equal.
            foreach (var c in config)
            {
                if (ComConfig.ContainsKey(c.Key))
                {
                    if (!Equals(ComConfig[c.Key], c.Value))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        #endregion








    }
}
