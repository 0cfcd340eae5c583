/*
 * Describes a pressure device type and turns its bus registers into named, editable protocol
 * fields. ReadConfiguration registers the device's switch, analog and peak channels and adds five
 * F30Double fields. ReadSettings reads registers with bus.F100 and bus.F106 and wraps each
 * response in field objects, stored either on the device or on a channel's ConfigFields. Its
 * per-channel blocks look channels up by name, so those fields appear only for channels already
 * registered. GenerateHash builds an MD5 digest from the five fields that ReadConfiguration adds,
 * and returns an empty string while any of them is missing.
 */
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Util;
using System;
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>
    /// Device subtype whose constructor sets the type tag and names for peak channel numbers 6 and
    /// 7, which ReadConfiguration later fills with PChannel objects.
    /// </summary>
    public class DV22_PP : Device
    {
        /// <summary>
        /// The alternative-name guards check by value, so a name already present under any key is
        /// not added again.
        /// </summary>
        public DV22_PP(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.dV_2PP;
            TempIntervalTic = 0.5;
            /* Add alternative name for p1 min and p1 max */
            if (!alternativeChannelNames.ContainsValue("P1 Min"))
            {
                alternativeChannelNames.Add(6, "P1 Min");
            }

            if (!alternativeChannelNames.ContainsValue("P1 Max"))
            {
                alternativeChannelNames.Add(7, "P1 Max");
            }
        }
        /// <summary>
        /// Builds an instance with zero year, week, class and group and an empty communication
        /// configuration.
        /// </summary>
        public DV22_PP() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {

        }
        /// <summary>
        /// Each bus read overwrites response, and the fields created right after it wrap that
        /// array, so every field is tied to the register read just before it. Fields built with 106
        /// as the first argument take F106 responses; the others take F100 responses.
        /// </summary>
        public override void ReadSettings(GarvizaProtocol bus)
        {
            /* Read Register B2 - Ziklushzeit Messung */
            byte[] response = bus.F100(address, 2);
            ConfigurationProtocolFields.Add("temperaturMeasureIntervall", new FByte(this, response, 2, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            /* Read Register B3 - Parameter Filter etc, p1D Channel */
            response = bus.F100(address, 3);
            // Four fields share this one register 3 response and differ only in their fifth
            // argument.
            ConfigurationProtocolFields.Add("adaptiveFilter", new F100Boolean(this, response, 3, 4, 0, SecurityLevel.Admin, SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("tempLowPasFilterEnabled", new F100Boolean(this, response, 3, 4, 1, SecurityLevel.Admin, SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("overSamplingRatio", new F100MaskedByte(this, response, 3, 4, 28, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("samplePerAverage", new F100MaskedByte(this, response, 3, 4, 96, SecurityLevel.Admin, SecurityLevel.Professional));
            /* Read Register B17 - Einheit */
            response = bus.F100(address, 17);
            ConfigurationProtocolFields.Add("startupUnit", new FByte(this, response, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            /* Grenzschalter */
            response = bus.F106(address, 0);
            // F106 reads use the FByte overload that takes 106 first, unlike the F100 fields
            // above.
            ConfigurationProtocolFields.Add("pSwitchEnableWrite", new FByte(106, this, response, 0, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            response = bus.F106(address, 1);

            // One F106 response feeds four fields, taken from positions 0 to 3 in the order group,
            // class, year, week.
            ConfigurationProtocolFields.Add("pSwitchGroup", new FByte(106, this, response, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("pSwitchClass", new FByte(106, this, response, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("pSwitchYear", new FByte(106, this, response, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("pSwitchWeek", new FByte(106, this, response, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));

            response = bus.F106(address, 2);
            // FuInt32 is given four positions, 0 to 3, of the same response.
            ConfigurationProtocolFields.Add("pSwitchSN", new FuInt32(106, this, response, 2, 0, 1, 2, 3, SecurityLevel.Normal, SecurityLevel.Normal));

            response = bus.F106(address, 4);
            ConfigurationProtocolFields.Add("pSwitchAnzByte", new FByte(106, this, response, 4, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            response = bus.F106(address, 11);
            ConfigurationProtocolFields.Add("pSwitchWindowHysteris", new FByte(106, this, response, 11, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            /* Read convert constant */
            ConfigurationProtocolFields.Add("factorAdcBar", new F30Double(this, 82, SecurityLevel.Normal, SecurityLevel.Normal));

            /* Read Register for diffrent Channels */
            /* Read registers for p1 */
            try
            {
                // If "P1" is not registered, the indexer throws KeyNotFoundException before any
                // Add runs. The empty catch then skips this channel and lets reading go on with
                // the next block.
                channels["P1"].ConfigFields.Add("offset", new F30Double(this, 64, SecurityLevel.Admin, SecurityLevel.Professional));
                channels["P1"].ConfigFields.Add("gain", new F30Double(this, 65, SecurityLevel.Admin, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException)
            {

            }
            /* Read registers for p2 */
            try
            {
                channels["P2"].ConfigFields.Add("offset", new F30Double(this, 66, SecurityLevel.Admin, SecurityLevel.Professional));
                channels["P2"].ConfigFields.Add("gain", new F30Double(this, 67, SecurityLevel.Admin, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException)
            {

            }

            /* Read registers for Analog 1 */
            try
            {
                // ReadConfiguration adds the analog channel under channelA.Name. This lookup
                // succeeds only if that name equals "Analog 1"; otherwise the whole block is
                // skipped.
                channels["Analog 1"].ConfigFields.Add("offset", new F30Double(this, 54, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["Analog 1"].ConfigFields.Add("gain", new F30Double(this, 55, SecurityLevel.Professional, SecurityLevel.Professional));
                /* Input/Output  Analog 1 */
                channels["Analog 1"].ConfigFields.Add("pressureMinSignal", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("pressureMaxSignal", new F30Double(this, 93, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("analogueMinSignal", new F30Double(this, 94, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("analogueMaxSignal", new F30Double(this, 95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {

            }
            /* Read registers for switch 1 */
            try
            {
                // The F106 register 9 read happens only when "Switch 1" exists, because this
                // lookup throws first when it does not.
                channels["Switch 1"].ConfigFields.Add("switchLowerThreshold", new F30Double(this, 72, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].ConfigFields.Add("switchUpperThreshold", new F30Double(this, 73, SecurityLevel.Normal, SecurityLevel.Normal));
                /* Open Close Config */
                response = bus.F106(address, 9);
                channels["Switch 1"].ConfigFields.Add("openCloseConfig", new FByte(106, this, response, 9, 0, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].ConfigFields.Add("closeDelay", new FByte(106, this, response, 9, 1, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].ConfigFields.Add("openDelay", new FByte(106, this, response, 9, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {

            }
            /* Read registers for switch 2 */
            try
            {
                // Same layout as Switch 1, using the second pair of threshold indices and F106
                // register 10.
                channels["Switch 2"].ConfigFields.Add("switchLowerThreshold", new F30Double(this, 78, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 2"].ConfigFields.Add("switchUpperThreshold", new F30Double(this, 79, SecurityLevel.Normal, SecurityLevel.Normal));
                /* Open Close Config */
                response = bus.F106(address, 10);

                channels["Switch 2"].ConfigFields.Add("openCloseConfig", new FByte(106, this, response, 10, 0, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 2"].ConfigFields.Add("closeDelay", new FByte(106, this, response, 10, 1, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 2"].ConfigFields.Add("openDelay", new FByte(106, this, response, 10, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {

            }
        }

        /// <summary>
        /// Switch and analog channels are added with Add, which fails if the name is already a key.
        /// The two peak channels use replace-or-add, so an entry already stored under the same name
        /// is overwritten.
        /// </summary>
        public override void ReadConfiguration(GarvizaProtocol bus)
        {
            /* Switch 1 */
            SChannel channel = new SChannel(this);
            channel.Number = Channel.ChannelNameToNr("Switch 1");
            channels.Add("Switch 1", channel);
            /* Switch 2 */
            channel = new SChannel(this);
            channel.Number = Channel.ChannelNameToNr("Switch 2");
            channels.Add("Switch 2", channel);
            /* Analog 1 */
            AChannel channelA = new AChannel(this);
            channelA.Number = Channel.ChannelNameToNr("Analog 1");
            Channels.Add(channelA.Name, channelA);
            /* Peak min & max*/
            PChannel channelP = new PChannel(this);
            // Number 6 matches the "P1 Min" alternative name that the constructor registers.
            channelP.Number = 6;
            if (channels.ContainsKey(channelP.Name))
            {
                channels[channelP.Name] = channelP;
            }
            else
            {
                channels.Add(channelP.Name, channelP);
            }

            channelP = new PChannel(this);
            // Number 7 matches the "P1 Max" alternative name.
            channelP.Number = 7;
            if (channels.ContainsKey(channelP.Name))
            {
                channels[channelP.Name] = channelP;
            }
            else
            {
                channels.Add(channelP.Name, channelP);
            }
            // These five fields are the exact inputs of GenerateHash, so adding, removing or
            // renaming one changes or breaks the hash.
            ConfigurationProtocolFields.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Admin));
        }

        /// <summary>
        /// Returns a hex MD5 digest of the five configuration fields added in ReadConfiguration, or
        /// an empty string on any failure.
        /// </summary>
        protected override String GenerateHash()
        {
            try
            {
                // Concatenation order is part of the hash input: swapping two fields yields a
                // different string and so a different digest.
                String res = ConfigurationProtocolFields["P1D_C"].ToString()
                    + ConfigurationProtocolFields["P1C_C"].ToString()
                    + ConfigurationProtocolFields["P1B_D"].ToString()
                    + ConfigurationProtocolFields["P1B_C"].ToString()
                    + ConfigurationProtocolFields["abdt"].ToString();
                // Hashes the ASCII bytes of the concatenated string and strips the spaces that
                // KUtil.ArrayToString leaves in its output, giving one unbroken hex string.
                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.ASCII.GetBytes(res))).Replace(" ", "");
            }
            catch (Exception)
            {

            }
            // Reached when any of the five keys is absent, for example before ReadConfiguration
            // has run, or when any ToString or the hashing throws, because the catch swallows the
            // exception.
            return "";
        }
    }
}
