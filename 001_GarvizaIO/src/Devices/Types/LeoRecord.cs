/*
 * Describes the LEO Record device type. It matches LEO 5 in readout settings, custom values, P1/P2
 * gain and offset fields and hashing, but handles channels 6 and 7 by device date. When DeviceYear
 * is 6 and DeviceWeek is 52, init names channel 6 "P1 Min" and channel 7 "P1 Max", and
 * ReadConfiguration recreates both as P channels. For any other date, init leaves no alternative
 * names and ReadConfiguration removes channels 6 and 7. init runs in the constructor and again
 * after XML deserialisation, and GenerateHash depends on the five fields ReadConfiguration adds.
 */
using System.Collections.Generic;
using Garviza.IO.Util;

namespace Garviza.IO.Devices.Types
{
    /// <summary>
    /// Device type LEO Record.
    /// </summary>
    public class LeoRecord : Device
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeoRecord"/> class.
        /// </summary>
        /// <param name="dYear">The d year.</param>
        /// <param name="dWeek">The d week.</param>
        /// <param name="dClass">The d class.</param>
        /// <param name="dGroup">The d group.</param>
        /// <param name="comConfig">The com configuration.</param>
        public LeoRecord(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            this.Type = TypeName.LeoRecord;
            // A tick of 1 is used for every LeoRecord, whatever constructor arguments are given.
            TempIntervalTic = 1;

            startupUnits = new List<string>();

            // This is the same step finishXmlDeserialisation repeats, so the alternative names
            // follow the device date in both paths.
            init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LeoRecord"/> class.
        /// </summary>
        public LeoRecord()
            : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// The map is rebuilt from scratch each time. Clearing first lets this run in the
        /// constructor and again after deserialisation without leaving stale names.
        /// </summary>
        private void init()
        {
            alternativeChannelNames.Clear();

            //LeoRecord_P10 = 6.52
            if (this.DeviceYear == 6 && this.DeviceWeek == 52)
            {
                // After the Clear above these checks always pass, so a 6/52 device ends with
                // exactly two entries: 6 as "P1 Min" and 7 as "P1 Max".
                if (!alternativeChannelNames.ContainsValue("P1 Min"))
                {
                    alternativeChannelNames.Add(6, "P1 Min");
                }

                if (!alternativeChannelNames.ContainsValue("P1 Max"))
                {
                    alternativeChannelNames.Add(7, "P1 Max");
                }
            }
        }

        /// <summary>
        /// Reads the settings from device and stores them in configuration protocol fields.
        /// </summary>
        /// <param name="bus">The protocol to communicate with</param>
        public override void ReadSettings(Communication.GarvizaProtocol bus)
        {
            // One device read feeds the six readout fields below. Element 1 must exist for the two
            // nibble fields, and the other four get the whole array with arguments 3 and 2.
            byte[] x100ReadoutConfig = bus.F100(address, 3);
            ConfigurationProtocolFields.Add("tCompP1Channel", new ProtocolFieldsHelper.F100Nibble(this, x100ReadoutConfig[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("tCompP2Channel", new ProtocolFieldsHelper.F100Nibble(this, x100ReadoutConfig[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("adaptiveFilter", new ProtocolFieldsHelper.F100Boolean(this, x100ReadoutConfig, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("tempLowPasFilterEnabled", new ProtocolFieldsHelper.F100Boolean(this, x100ReadoutConfig, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Professional));
            // The masks do not overlap. 0x1C covers bits 2 to 4 (masked value 0 to 28), and 0x60
            // covers bits 5 and 6.
            ConfigurationProtocolFields.Add("overSamplingRatio", new ProtocolFieldsHelper.F100MaskedByte(this, x100ReadoutConfig, 3, 2, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("samplePerAverage", new ProtocolFieldsHelper.F100MaskedByte(this, x100ReadoutConfig, 3, 2, 0x60, SecurityLevel.Admin, SecurityLevel.Professional));

            //Custom values
            ConfigurationProtocolFields.Add("customValue1", new ProtocolFieldsHelper.F30Double(this, 100, SecurityLevel.Normal, SecurityLevel.Normal));
            // Each customValueN maps to register 99 + N, so customValue1 is register 100 and
            // customValue12 is register 111.
            ConfigurationProtocolFields.Add("customValue2", new ProtocolFieldsHelper.F30Double(this, 101, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue3", new ProtocolFieldsHelper.F30Double(this, 102, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue4", new ProtocolFieldsHelper.F30Double(this, 103, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue5", new ProtocolFieldsHelper.F30Double(this, 104, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue6", new ProtocolFieldsHelper.F30Double(this, 105, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue7", new ProtocolFieldsHelper.F30Double(this, 106, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue8", new ProtocolFieldsHelper.F30Double(this, 107, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue9", new ProtocolFieldsHelper.F30Double(this, 108, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue10", new ProtocolFieldsHelper.F30Double(this, 109, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue11", new ProtocolFieldsHelper.F30Double(this, 110, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue12", new ProtocolFieldsHelper.F30Double(this, 111, SecurityLevel.Normal, SecurityLevel.Normal));
            
            // adding fields for DiagnosticProtocol
            try
            {
                // Here a ContainsKey check skips a missing channel before any lookup, so the catch
                // is only a fallback.
                if (channels.ContainsKey("P1"))
                {
                    // P1 gain is register 65, its offset register 64.
                    channels["P1"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, 65, SecurityLevel.Normal, SecurityLevel.Normal));
                    // The P1 offset is an FZero field on register 64 with arguments 0 and 1. Its
                    // gain is on register 65.
                    channels["P1"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, 64, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
            }
            catch (KeyNotFoundException)
            {
            }
            try
            {
                if(channels.ContainsKey("P2"))
                {
                    // P2 gain and offset use registers 67 and 66, one pair above P1's 65 and 64.
                    channels["P2"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, 67, SecurityLevel.Normal, SecurityLevel.Normal));
                    channels["P2"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, 66, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Reads the configuration from the device and make all needed calculations for STM readout data
        /// </summary>
        public override void ReadConfiguration(Communication.GarvizaProtocol bus)
        {
            //LeoRecord_P10 = 6.52
            channels.Remove(Garviza.IO.Devices.Channels.Channel.channelNrToStr(6, this));
            // Both slots are removed by their channel names first. Remove on an absent key does
            // nothing, and clearing the slots lets the Add calls below avoid a duplicate key.
            channels.Remove(Garviza.IO.Devices.Channels.Channel.channelNrToStr(7, this));
            // Only the 6/52 device gets channels 6 and 7 back, as P channels. Every other
            // LeoRecord leaves this method without them.
            if (this.DeviceYear == 6 && this.DeviceWeek == 52) // P10
            {
                // The key is read from Name after Number is set to 6, and likewise to 7 for the
                // second channel.
                var p1Min = new Channels.PChannel(this);
                p1Min.Number = 6;
                channels.Add(p1Min.Name, p1Min);

                var p1Max = new Channels.PChannel(this);
                p1Max.Number = 7;
                channels.Add(p1Max.Name, p1Max);
            }
            // Unlike LEO 5, no min/max fields are attached to channels 6 and 7. The five
            // admin-only fields that follow are exactly what GenerateHash reads.
            ConfigurationProtocolFields.Add("P1D_C", new ProtocolFieldsHelper.F30Double(this, 0x15, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1C_C", new ProtocolFieldsHelper.F30Double(this, 0x19, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_D", new ProtocolFieldsHelper.F30Double(this, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_C", new ProtocolFieldsHelper.F30Double(this, 0x1D, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("abdt", new ProtocolFieldsHelper.F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Admin));
        }

        /// <summary>
        /// Generates the MD5 hash from the configuration data.
        /// </summary>
        /// <returns>The hash as a string.</returns>
        protected override string GenerateHash()
        {
            try
            {
                // The order P1D_C, P1C_C, P1B_D, P1B_C, abdt is part of the result. Swapping two
                // fields gives a different hash for the same values.
                var allChannels = ConfigurationProtocolFields["P1D_C"].ToString() +
                                  ConfigurationProtocolFields["P1C_C"].ToString() +
                                  ConfigurationProtocolFields["P1B_D"].ToString() +
                                  ConfigurationProtocolFields["P1B_C"].ToString() +
                                  ConfigurationProtocolFields["abdt"].ToString();
                // The joined text is ASCII-encoded, where non-ASCII characters become '?'. It is
                // then hashed with MD5, and spaces are stripped from ArrayToString's text.
                return
                    Util.KUtil.ArrayToString(
                        new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(
                            System.Text.Encoding.ASCII.GetBytes(allChannels))).Replace(" ", "");
            }
            catch (System.Exception)
            {
            }
            // This is reached when any step throws, for example on a missing key before
            // ReadConfiguration has run. Callers get an empty string instead of an exception.
            return "";
        }

        /// <summary>
        /// The base step runs first and init afterwards, so the date-based names replace whatever
        /// alternative names came from XML.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            //Set alternative channel names after the xmldeserialization
            this.init();
        }
    }
}
