/*
 * Describes the LEO 5 device type. The constructor fixes its type, sets a temperature interval
 * tick of 1, starts with no startup units and clears the alternative channel names;
 * finishXmlDeserialisation clears those names again after the base step. ReadSettings builds
 * readout and custom-value fields from one bus.F100 read, and adds gain and offset fields to
 * channels P1 and P2 if they exist. ReadConfiguration adds P channels 8 and 9 with shared min and
 * max fields, plus five admin-only fields. GenerateHash depends on those five fields, and on any
 * exception it returns an empty string.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>
    /// Device type LEO 5.
    /// </summary>
    public class Leo5 : Device
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Leo5"/> class.
        /// </summary>
        /// <param name="dYear">The d year.</param>
        /// <param name="dWeek">The d week.</param>
        /// <param name="dClass">The d class.</param>
        /// <param name="dGroup">The d group.</param>
        /// <param name="comConfig">The com configuration.</param>
        public Leo5(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            this.Type = TypeName.Leo5;
            // A tick of 1 is used for every LEO 5, whatever constructor arguments are given.
            TempIntervalTic = 1;

            startupUnits = new List<string>();

            // This is the same reset that finishXmlDeserialisation repeats, so constructed and
            // deserialised devices both end with no alternative channel names.
            init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Leo5"/> class.
        /// </summary>
        public Leo5()
            : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// LEO 5 defines no alternative channel names, so resetting them means only emptying the
        /// map.
        /// </summary>
        private void init()
        {
            alternativeChannelNames.Clear();
        }

        /// <summary>
        /// Reads the settings from device and stores them in configuration protocol fields.
        /// </summary>
        /// <param name="bus">The protocol to communicate with</param>
        public override void ReadSettings(Communication.GarvizaProtocol bus)
        {
            // One device read feeds the six readout fields below. Element 1 must exist for the two
            // nibble fields, and the other four get the whole array with the same arguments 3 and
            // 2.
            byte[] x100ReadoutConfig = bus.F100(address, 3);
            // Both compensation-channel fields come from the same byte, element 1, and differ only
            // in the boolean flag.
            ConfigurationProtocolFields.Add("tCompP1Channel", new ProtocolFieldsHelper.F100Nibble(this, x100ReadoutConfig[1], 3, 1, false, Util.SecurityLevel.Admin, Util.SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("tCompP2Channel", new ProtocolFieldsHelper.F100Nibble(this, x100ReadoutConfig[1], 3, 1, true, Util.SecurityLevel.Admin, Util.SecurityLevel.Professional));
            // The two boolean fields share arguments 3 and 2 and differ only in the last argument,
            // 0 versus 1.
            ConfigurationProtocolFields.Add("adaptiveFilter", new ProtocolFieldsHelper.F100Boolean(this, x100ReadoutConfig, 3, 2, 0, Util.SecurityLevel.Admin, Util.SecurityLevel.Professional));
            ConfigurationProtocolFields.Add("tempLowPasFilterEnabled", new ProtocolFieldsHelper.F100Boolean(this, x100ReadoutConfig, 3, 2, 1, Util.SecurityLevel.Admin, Util.SecurityLevel.Professional));
            // The masks do not overlap. 0x1C covers bits 2 to 4, so the masked value is 0 to 28.
            // 0x60 covers bits 5 and 6.
            ConfigurationProtocolFields.Add("overSamplingRatio", new ProtocolFieldsHelper.F100MaskedByte(this, x100ReadoutConfig, 3, 2, 0x1C, Util.SecurityLevel.Admin, Util.SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("samplePerAverage", new ProtocolFieldsHelper.F100MaskedByte(this, x100ReadoutConfig, 3, 2, 0x60, Util.SecurityLevel.Admin, Util.SecurityLevel.Professional));

            //Custom values
            ConfigurationProtocolFields.Add("customValue1", new ProtocolFieldsHelper.F30Double(this, 100, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            // Each customValueN maps to register 99 + N, so customValue1 is register 100 and
            // customValue12 is register 111. Both security levels are Normal.
            ConfigurationProtocolFields.Add("customValue2", new ProtocolFieldsHelper.F30Double(this, 101, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue3", new ProtocolFieldsHelper.F30Double(this, 102, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue4", new ProtocolFieldsHelper.F30Double(this, 103, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue5", new ProtocolFieldsHelper.F30Double(this, 104, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue6", new ProtocolFieldsHelper.F30Double(this, 105, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue7", new ProtocolFieldsHelper.F30Double(this, 106, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue8", new ProtocolFieldsHelper.F30Double(this, 107, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue9", new ProtocolFieldsHelper.F30Double(this, 108, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue10", new ProtocolFieldsHelper.F30Double(this, 109, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue11", new ProtocolFieldsHelper.F30Double(this, 110, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customValue12", new ProtocolFieldsHelper.F30Double(this, 111, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));

            // adding fields for DiagnosticProtocol
            try
            {
                // P1 gain is register 65, its offset register 64.
                channels["P1"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, 65, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
                // The P1 offset is an FZero field on register 64 with arguments 0 and 1. P2 below
                // mirrors this with register 66 and arguments 2 and 3.
                channels["P1"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, 64, 0, 1, true, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {
            }
            // If channel P1 is absent, the indexer throws KeyNotFoundException. The empty catch
            // swallows it, so P2 is still tried and the settings read finishes either way.
            try
            {
                // P2 gain and offset use registers 67 and 66, one pair above P1's 65 and 64.
                channels["P2"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, 67, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
                channels["P2"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, 66, 2, 3, true, Util.SecurityLevel.Normal, Util.SecurityLevel.Normal));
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
            // Channel numbers 8 and 9 become extra P channels keyed by their Name. The lookups by
            // "P1Min" and "P1Max" below depend on those names matching.
            var p1Min = new Channels.PChannel(this);
            p1Min.Number = 8;
            channels.Add(p1Min.Name, p1Min);

            var p1Max = new Channels.PChannel(this);
            p1Max.Number = 9;
            channels.Add(p1Max.Name, p1Max);

            //Add to channel
            this.Channels["P1Min"].ConfigFields.Add("minValue", new ProtocolFieldsHelper.F30Double(this, 0x50, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));
            this.Channels["P1Min"].ConfigFields.Add("maxValue", new ProtocolFieldsHelper.F30Double(this, 0x51, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));

            // P1Max gets fields on the same registers, 0x50 and 0x51, as P1Min, so both channels
            // share one min/max pair.
            this.Channels["P1Max"].ConfigFields.Add("minValue", new ProtocolFieldsHelper.F30Double(this, 0x50, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));
            this.Channels["P1Max"].ConfigFields.Add("maxValue", new ProtocolFieldsHelper.F30Double(this, 0x51, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));

            // These five admin-only fields are exactly what GenerateHash reads. Renaming or
            // dropping one makes it return an empty string.
            ConfigurationProtocolFields.Add("P1D_C", new ProtocolFieldsHelper.F30Double(this, 0x15, Util.SecurityLevel.Admin, Util.SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1C_C", new ProtocolFieldsHelper.F30Double(this, 0x19, Util.SecurityLevel.Admin, Util.SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_D", new ProtocolFieldsHelper.F30Double(this, 0x1C, Util.SecurityLevel.Admin, Util.SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_C", new ProtocolFieldsHelper.F30Double(this, 0x1D, Util.SecurityLevel.Admin, Util.SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("abdt", new ProtocolFieldsHelper.F30Double(this, 0x63, Util.SecurityLevel.Admin, Util.SecurityLevel.Admin));
        }

        /// <summary>
        /// Generates the MD5 hash from the configuration data.
        /// </summary>
        /// <returns>The hash as a string.</returns>
        protected override string GenerateHash()
        {
            // The fields' ToString values are joined in a fixed order, encoded as ASCII and hashed
            // with MD5. Any spaces in the ArrayToString text are then removed.
            try
            {
                // The order P1D_C, P1C_C, P1B_D, P1B_C, abdt is part of the result. Swapping two
                // fields gives a different hash for the same values.
                var allChannels = ConfigurationProtocolFields["P1D_C"].ToString() +
                                  ConfigurationProtocolFields["P1C_C"].ToString() +
                                  ConfigurationProtocolFields["P1B_D"].ToString() +
                                  ConfigurationProtocolFields["P1B_C"].ToString() +
                                  ConfigurationProtocolFields["abdt"].ToString();
                // ASCII encoding replaces any non-ASCII character with '?' before hashing.
                return
                    Util.KUtil.ArrayToString(
                        new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(
                            System.Text.Encoding.ASCII.GetBytes(allChannels))).Replace(" ", "");
            }
            catch (System.Exception)
            {
            }
            // This is reached when any step throws, for example on a missing key before
            // ReadConfiguration has run. Callers get an empty string, not an exception.
            return "";
        }

        /// <summary>
        /// The base step runs first and init afterwards, so clearing comes last and removes any
        /// alternative names restored from XML.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            //Reset the alternative channel names after the xmldeserialization
            this.init();
        }
    }
}
