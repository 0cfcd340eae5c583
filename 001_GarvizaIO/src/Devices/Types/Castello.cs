/*
 * Models one device type on the Garviza bus: it builds its channels and configuration fields from
 * bus reads and derives a hash from its compensation settings. The constructor and
 * finishXmlDeserialisation both call init, which registers the translated "Volume" name as an
 * alternative channel name. ReadConfiguration adds two switch and two analog channels plus five
 * compensation fields. ReadSettings reads several bus buffers into named fields and attaches
 * per-channel fields only to channels that already exist, so the switch and analog fields depend
 * on ReadConfiguration having added those channels first. GenerateHash then combines the five
 * compensation fields from ReadConfiguration into an MD5 string.
 */
using Garviza.IO;
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Util;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Garviza.IO.Devices.Types
{
    /// <summary>
    /// Device subtype whose fields are stored by name in ConfigurationProtocolFields and in each
    /// channel's ConfigFields, each bound to this device and a bus location.
    /// </summary>
    public class Castello : Device
    {
        /// <summary>
        /// Shared translator instance, kept so init and ReadSettings resolve the same localized
        /// "Volume" text.
        /// </summary>
        readonly Util.Translator _translator;

        /// <summary>
        /// Passes the four identifying numbers and the communication settings to Device, then marks
        /// the type, sets the temperature interval tick to 0.5 and runs init.
        /// </summary>
        public Castello(int dYear, int dWeek, int dClass, int dGroup,
                        Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            this.Type = TypeName.Castello;
            this.TempIntervalTic = 0.5;
            // Must be assigned before init, because init calls into the translator.
            _translator = Garviza.IO.Util.Translator.Instance;
            init();
        }

        /// <summary>
        /// Parameterless form, as serializers such as XmlSerializer need; it chains zero
        /// identifiers and an empty settings dictionary into the main constructor, so init still
        /// runs.
        /// </summary>
        public Castello() : this(0, 0, 0, 0,
                                new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// Runs from both construction and finishXmlDeserialisation, so it must be safe to call
        /// more than once.
        /// </summary>
        private void init()
        {
            // The ContainsValue check stops a second call from adding the translated name again;
            // it is registered under key 0.
            if (!alternativeChannelNames.ContainsValue(_translator.translate("Volume", "Volume")))
            {
                alternativeChannelNames.Add(0, _translator.translate("Volume", "Volume"));
            }
        }

        /// <summary>
        /// Reads each buffer from the bus once and creates several fields from it. Fields for a
        /// missing channel are skipped silently. At the end, the unit of the volume channel is set
        /// from the displayUnit byte.
        /// </summary>
        public override void ReadSettings(GarvizaProtocol bus)
        {
            byte[] buffer;
            // Resolved once here, because it is the key used to find the volume channel when the
            // unit is set at the end.
            string kbvVolume = _translator.translate("Volume", "Volume");

            // Each field built from this buffer receives the same number passed to F100 (here 2)
            // plus a position inside the returned buffer (here 4).
            buffer = bus.F100(this.address, 2);
            this.ConfigurationProtocolFields.Add("temperaturMeasureIntervall", new FByte(this, buffer, 2, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 3);
            // Unlike its neighbours, this field receives only buffer[1], a single byte, instead of
            // the whole buffer.
            this.ConfigurationProtocolFields.Add("tCompP1Channel", new F100Nibble(this, buffer[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));
            // Both boolean fields read position 2 of buffer 3 and differ only in their last
            // argument (0 and 1).
            this.ConfigurationProtocolFields.Add("adaptiveFilter", new F100Boolean(this, buffer, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tempLowPasFilterEnabled", new F100Boolean(this, buffer, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            // Masked fields also read position 2 of buffer 3, each with its own mask value (28
            // here, 96 below). Their security levels differ: Admin/Admin here, Professional/Normal
            // for samplePerAverage.
            this.ConfigurationProtocolFields.Add("overSamplingRatio", new F100MaskedByte(this, buffer, 3, 2, 28, SecurityLevel.Admin, SecurityLevel.Admin));
            this.ConfigurationProtocolFields.Add("samplePerAverage", new F100MaskedByte(this, buffer, 3, 2, 96, SecurityLevel.Professional, SecurityLevel.Normal));

            // Adds the "lock" variable group before the lock flags are created from buffer 15.
            this.VarGroups.Add("lock");
            buffer = bus.F100(address, 15);
            // All seven lock flags share buffer 15 and position 0. They differ only in the last
            // argument: 0, 2, 3, 4, 5, 6 and 7.
            this.ConfigurationProtocolFields.Add("lockFunctionMin", new F100Boolean(this, buffer, 15, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("lockFunctionReset", new F100Boolean(this, buffer, 15, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("lockFunctionOff", new F100Boolean(this, buffer, 15, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("lockFunctionMano", new F100Boolean(this, buffer, 15, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("lockFunctionZeroSet", new F100Boolean(this, buffer, 15, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("lockFunctionZeroRes", new F100Boolean(this, buffer, 15, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("lockFunctionCont", new F100Boolean(this, buffer, 15, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));

            // Buffers 10 to 13 hold plain byte fields at consecutive positions, e.g. buffer 11
            // supplies displayUnit at 0 through displayChannel at 3.
            buffer = bus.F100(this.address, 10);
            this.ConfigurationProtocolFields.Add("tankType", new FByte(this, buffer, 10, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankEnding", new FByte(this, buffer, 10, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 11);
            this.ConfigurationProtocolFields.Add("displayUnit", new FByte(this, buffer, 11, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("positionDecimalpoint", new FByte(this, buffer, 11, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("displayTime", new FByte(this, buffer, 11, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("displayChannel", new FByte(this, buffer, 11, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 12);
            this.ConfigurationProtocolFields.Add("p1Type", new FByte(this, buffer, 12, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("p2Type", new FByte(this, buffer, 12, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 13);
            this.ConfigurationProtocolFields.Add("buttonMode", new FByte(this, buffer, 13, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            // The F30Double fields take no buffer, only an address, so these lines send no F100
            // request.
            this.ConfigurationProtocolFields.Add("tankHeight", new F30Double(this, 0x78, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankWidth", new F30Double(this, 0x79, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankLength", new F30Double(this, 0x7a, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("sensorDepth", new F30Double(this, 0x7b, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("liquidDensity", new F30Double(this, 0x7c, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("flashingLow", new F30Double(this, 0x7d, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("flashingHigh", new F30Double(this, 0x7e, SecurityLevel.Normal, SecurityLevel.Normal));
            // Pressure entries 1 to 15 use consecutive addresses 0x8d to 0x9b.
            this.ConfigurationProtocolFields.Add("tankPressure1", new F30Double(this, 0x8d, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure2", new F30Double(this, 0x8e, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure3", new F30Double(this, 0x8f, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure4", new F30Double(this, 0x90, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure5", new F30Double(this, 0x91, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure6", new F30Double(this, 0x92, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure7", new F30Double(this, 0x93, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure8", new F30Double(this, 0x94, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure9", new F30Double(this, 0x95, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure10", new F30Double(this, 0x96, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure11", new F30Double(this, 0x97, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure12", new F30Double(this, 0x98, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure13", new F30Double(this, 0x99, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure14", new F30Double(this, 0x9a, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankPressure15", new F30Double(this, 0x9b, SecurityLevel.Normal, SecurityLevel.Normal));
            // Display entries 1 to 15 follow directly, at 0x9c to 0xaa.
            this.ConfigurationProtocolFields.Add("tankDisplay1", new F30Double(this, 0x9c, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay2", new F30Double(this, 0x9d, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay3", new F30Double(this, 0x9e, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay4", new F30Double(this, 0x9f, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay5", new F30Double(this, 0xa0, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay6", new F30Double(this, 0xa1, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay7", new F30Double(this, 0xa2, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay8", new F30Double(this, 0xa3, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay9", new F30Double(this, 0xa4, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay10", new F30Double(this, 0xa5, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay11", new F30Double(this, 0xa6, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay12", new F30Double(this, 0xa7, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay13", new F30Double(this, 0xa8, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay14", new F30Double(this, 0xa9, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("tankDisplay15", new F30Double(this, 0xaa, SecurityLevel.Normal, SecurityLevel.Normal));
            this.ConfigurationProtocolFields.Add("resolution", new F30Double(this, 0x5c, SecurityLevel.Admin, SecurityLevel.Normal));

            // Each channel block sits in its own try, so a missing channel key skips only that
            // block and the rest still run.
            try
            {
                // Offsets for P1, P2 and CH6 are attached only when those channels exist in the
                // channels collection.
                this.channels["P1"].ConfigFields.Add("offset", new F30Double(this, 0x40, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException) { }
            try
            {
                this.channels["P2"].ConfigFields.Add("offset", new F30Double(this, 0x42, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException) { }
            try
            {
                this.channels["CH6"].ConfigFields.Add("offset", new F30Double(this, 0x46, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException) { }
            try
            {
                // If "Analog 1" is absent, the first indexer throws and none of its four signal
                // fields is added.
                this.channels["Analog 1"].ConfigFields.Add("pressureMinSignal", new F30Double(this, 0x5c, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 1"].ConfigFields.Add("pressureMaxSignal", new F30Double(this, 0x5d, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 1"].ConfigFields.Add("analogueMinSignal", new F30Double(this, 0x5e, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 1"].ConfigFields.Add("analogueMaxSignal", new F30Double(this, 0x5f, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            try
            {
                this.channels["Analog 2"].ConfigFields.Add("pressureMinSignal", new F30Double(this, 0x60, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 2"].ConfigFields.Add("pressureMaxSignal", new F30Double(this, 0x61, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 2"].ConfigFields.Add("analogueMinSignal", new F30Double(this, 0x62, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 2"].ConfigFields.Add("analogueMaxSignal", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            // "Switch 1" and "Switch 2" are added by ReadConfiguration, so these fields attach
            // only if that ran earlier.
            try
            {
                this.channels["Switch 1"].ConfigFields.Add("switchLowerThreshold", new F30Double(this, 0x48, SecurityLevel.Normal, SecurityLevel.Normal));
                this.channels["Switch 1"].ConfigFields.Add("switchUpperThreshold", new F30Double(this, 0x49, SecurityLevel.Normal, SecurityLevel.Normal));
                // Because the indexer on the line above throws first when "Switch 1" is missing,
                // the F106 request for 9 is then never sent.
                buffer = bus.F106(this.address, 9);
                // This FByte overload takes 106 as an extra first argument, matching the F106
                // read, unlike the F100-based fields above.
                this.channels["Switch 1"].ConfigFields.Add("openCloseConfig", new FByte(106, this, buffer, 9, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }

            try
            {
                this.channels["Switch 2"].ConfigFields.Add("switchLowerThreshold", new F30Double(this, 0x4e, SecurityLevel.Normal, SecurityLevel.Normal));
                this.channels["Switch 2"].ConfigFields.Add("switchUpperThreshold", new F30Double(this, 0x4f, SecurityLevel.Normal, SecurityLevel.Normal));
                // Switch 2 uses F106 buffer 10, with thresholds at 0x4e and 0x4f.
                buffer = bus.F106(this.address, 10);
                this.channels["Switch 2"].ConfigFields.Add("openCloseConfig", new FByte(106, this, buffer, 10, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }



            // Maps the displayUnit byte read from buffer 11 to a unit label for the volume
            // channel.
            try
            {
                // displayUnit was added earlier in this method, so this lookup normally succeeds.
                // If it throws KeyNotFoundException, the unit is left unchanged.
                byte b = ConfigurationProtocolFields["displayUnit"].ToByte();
                string value;
                switch (b)
                {
                    // Examples: byte 2 gives "US Gallon" and byte 3 gives "%".
                    case 0:
                        value = "Liter";
                        break;

                    case 1:
                        value = "Hectoliter";
                        break;

                    case 2:
                        value = "US Gallon";
                        break;

                    case 3:
                        value = "%";
                        break;

                    // Any value outside 0 to 3, e.g. 7, gives "n.def." and does not throw.
                    default:
                        value = "n.def.";
                        break;
                }
                // Only a channel keyed by the translated "Volume" text receives the unit; without
                // one, the mapped value is dropped.
                if (this.channels.ContainsKey(kbvVolume))
                {
                    this.channels[kbvVolume].Unit = value;
                }


            }
            catch (KeyNotFoundException) { }
        }// read settings

        /// <summary>
        /// Creates the fixed channel set and the compensation fields. ReadSettings and GenerateHash
        /// look these up by name, so they rely on this running first.
        /// </summary>
        public override void ReadConfiguration(GarvizaProtocol bus)
        {
            // Switch channels are keyed by literal names, which are the same strings ReadSettings
            // uses to look them up.
            SChannel swChann = new SChannel(this);
            swChann.Number = Channel.ChannelNameToNr("Switch 1");
            this.channels.Add("Switch 1", swChann);
            swChann = new SChannel(this);
            swChann.Number = Channel.ChannelNameToNr("Switch 2");
            this.channels.Add("Switch 2", swChann);

            // Analog channels are keyed by aChann.Name after Number is set, while ReadSettings
            // looks them up as "Analog 1" and "Analog 2".
            AChannel aChann = new AChannel(this);
            aChann.Number = Channel.ChannelNameToNr("Analog 1");
            this.Channels.Add(aChann.Name, aChann);
            aChann = new AChannel(this);
            aChann.Number = Channel.ChannelNameToNr("Analog 2");
            this.Channels.Add(aChann.Name, aChann);

            // compensation polynome
            this.ConfigurationProtocolFields.Add("P1D_C", new F30Double(this, 0x15, SecurityLevel.Admin, SecurityLevel.Admin));
            // The five fields added here (P1D_C to abdt) are exactly the inputs of GenerateHash;
            // renaming or removing one changes or breaks the hash.
            this.ConfigurationProtocolFields.Add("P1C_C", new F30Double(this, 0x19, SecurityLevel.Admin, SecurityLevel.Admin));
            this.ConfigurationProtocolFields.Add("P1B_D", new F30Double(this, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            this.ConfigurationProtocolFields.Add("P1B_C", new F30Double(this, 0x1D, SecurityLevel.Admin, SecurityLevel.Admin));
            this.ConfigurationProtocolFields.Add("abdt", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Admin));
        }

        /// <summary>
        /// Returns a hex-style MD5 digest of the compensation fields, or an empty string if any
        /// step throws.
        /// </summary>
        protected override string GenerateHash()
        {
            try
            {
                // The five field strings are joined in a fixed order with no separator, so
                // changing the order changes the hash.
                string data = ConfigurationProtocolFields["P1D_C"].ToString() +
                              ConfigurationProtocolFields["P1C_C"].ToString() +
                              ConfigurationProtocolFields["P1B_D"].ToString() +
                              ConfigurationProtocolFields["P1B_C"].ToString() +
                              ConfigurationProtocolFields["abdt"].ToString();
                // The string is encoded as ASCII and hashed with MD5 into 16 bytes.
                // KUtil.ArrayToString turns those bytes into text, and any spaces it contains are
                // removed.
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(data))).Replace(" ", "");
            }
            catch (Exception) { }
            // Reached whenever the block above throws, e.g. when ReadConfiguration has not added
            // P1D_C, so callers get "" instead of an exception.
            return "";
        }//GenerateHash

        /// <summary>
        /// After deserialisation, the base class finishes first. init then restores the translated
        /// "Volume" alternative name, and its guard keeps it from being duplicated.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            init();
        }
    }//Castello
}
