/*
 * Defines one device type on the bus and builds its settings model. The constructor fixes the type
 * name, the startup unit list and two alternative channel names. ReadConfiguration registers
 * Analog 1, the channels numbered 6 and 7, and five Admin-only numeric fields. ReadSettings reads
 * numbered F100 blocks from the device address and maps their bytes, bits and nibbles onto named
 * fields. It also looks up the channels that ReadConfiguration adds and silently skips any that
 * are not yet present. GenerateHash digests the five ReadConfiguration fields and returns an empty
 * string until they exist.
 */
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Util;
using System;
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    public class Leo3 : Device
    {
        public Leo3(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.LEO3;
            // Group 2 reports itself as ECO1 instead of LEO3. Every other group stays LEO3,
            // including the 0 passed by the parameterless constructor.
            if(dGroup == 2)
            {
                Type = TypeName.ECO1;
            }
            // The interval tick is fixed at 1 for both type names.
            TempIntervalTic = 1;

            // The seven units are in a fixed order. The seven lockUnit flags read in ReadSettings
            // use bits 0 to 6 of block 7 byte 1 in this same order.
            startupUnits = new List<string>();
            startupUnits.Add("Bar");
            startupUnits.Add("mBar/hPa");
            startupUnits.Add("kPa");
            startupUnits.Add("MPa");
            startupUnits.Add("PSI");
            startupUnits.Add("-");
            startupUnits.Add("kp/cm2");

            // The guard looks at names, not at keys 6 and 7, so a name already present under any
            // key is left as it is.
            if(!alternativeChannelNames.ContainsValue("P1 Min"))
            {
                alternativeChannelNames.Add(6, "P1 Min");
            }

            if(!alternativeChannelNames.ContainsValue("P1 Max"))
            {
                alternativeChannelNames.Add(7, "P1 Max");
            }
        }

        /// <summary>
        /// Creates an instance with all identifiers zero and an empty communication configuration;
        /// group 0 keeps the type LEO3.
        /// </summary>
        public Leo3() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }

        public override void ReadSettings(GarvizaProtocol bus)
        {
            // This character list is passed unchanged to all five unit-name fields below.
            List<char> pSeg = new List<char>(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', 'A', 'b', 'c', 'C', 'd', 'E', 'F', 'G', 'h', 'H', 'J', 'L', 'n', 'o', 'p', 'r', 's', 't', 'u', 'U', 'Z', '%', '°', '-', '`', ' ' });

            // Each bus.F100 call fetches one numbered block for this address. The fields below get
            // that array plus the same block number, so a field's block number must match the
            // block that val currently holds.
            byte[] val = bus.F100(address, 2);
            ConfigurationProtocolFields.Add("temperaturMeasureIntervall", new FByte(this, val, 2, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("cnt_Tcomp", new FByte(this, val, 2, 3, SecurityLevel.Admin, SecurityLevel.Normal));

            val = bus.F100(address, 3);
            // Only byte 1 of block 3 is handed over, not the whole array.
            ConfigurationProtocolFields.Add("tCompP1Channel", new F100Nibble(this, val[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));
            try
            {
                // Both Analog 1 fields come from byte 4 of block 3, one as a nibble and one as bit
                // 4. If the channel is absent, the first lookup throws and neither field is added.
                channels["Analog 1"].ConfigFields.Add("unit", new F100Nibble(this, val[4], 3, 4, false, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("analogueSourceChannel", new F100Boolean(this, val, 3, 4, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch(KeyNotFoundException) { }


            val = bus.F100(address, 4);
            // The 16-bit field is built from block 4 with the index arguments 0 and 1.
            ConfigurationProtocolFields.Add("pScale", new FuInt16(this, val, 4, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));

            val = bus.F100(address, 5);
            // Thirteen lock flags fill bits 0 to 7 of byte 0 and bits 0 to 4 of byte 1 in block 5;
            // deviceTyp is bit 0 of byte 2.
            VarGroups.Add("lock");
            ConfigurationProtocolFields.Add("lockFunctionMin", new F100Boolean(this, val, 5, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionReset", new F100Boolean(this, val, 5, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionOff", new F100Boolean(this, val, 5, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionMano", new F100Boolean(this, val, 5, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionPeak", new F100Boolean(this, val, 5, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionZeroSet", new F100Boolean(this, val, 5, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionZeroRes", new F100Boolean(this, val, 5, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionCont", new F100Boolean(this, val, 5, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionOutPSet", new F100Boolean(this, val, 5, 1, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionCodE", new F100Boolean(this, val, 5, 1, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionZero", new F100Boolean(this, val, 5, 1, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionFs", new F100Boolean(this, val, 5, 1, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockFunctionFactSet", new F100Boolean(this, val, 5, 1, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("deviceTyp", new F100Boolean(this, val, 5, 2, 0, SecurityLevel.Admin, SecurityLevel.Normal));

            // The onOff group is added before block 7 is read. Here both security levels are
            // Normal, unlike the Admin-level blocks above.
            VarGroups.Add("onOff");
            val = bus.F100(address, 7);
            ConfigurationProtocolFields.Add("startupUnit", new FByte(this, val, 7, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitBar", new F100Boolean(this, val, 7, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitmBar", new F100Boolean(this, val, 7, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitKPa", new F100Boolean(this, val, 7, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitMPa", new F100Boolean(this, val, 7, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitPSI", new F100Boolean(this, val, 7, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitUser", new F100Boolean(this, val, 7, 1, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("lockUnitkpcm2", new F100Boolean(this, val, 7, 1, 6, SecurityLevel.Normal, SecurityLevel.Normal));

            // Blocks 9 to 13 each hold one unit name with identical position arguments, so
            // unitName1 to unitName5 differ only in block number.
            val = bus.F100(address, 9);
            ConfigurationProtocolFields.Add("unitName1", new F100String(this, val, 9, 0, 3, 255, pSeg, SecurityLevel.Normal, SecurityLevel.Normal));

            val = bus.F100(address, 10);
            ConfigurationProtocolFields.Add("unitName2", new F100String(this, val, 10, 0, 3, 255, pSeg, SecurityLevel.Normal, SecurityLevel.Normal));

            val = bus.F100(address, 11);
            ConfigurationProtocolFields.Add("unitName3", new F100String(this, val, 11, 0, 3, 255, pSeg, SecurityLevel.Normal, SecurityLevel.Normal));

            val = bus.F100(address, 12);
            ConfigurationProtocolFields.Add("unitName4", new F100String(this, val, 12, 0, 3, 255, pSeg, SecurityLevel.Normal, SecurityLevel.Normal));

            val = bus.F100(address, 13);
            ConfigurationProtocolFields.Add("unitName5", new F100String(this, val, 13, 0, 3, 255, pSeg, SecurityLevel.Normal, SecurityLevel.Normal));

            // The five factors come through F30Double by parameter numbers 112 to 116 rather than
            // from an F100 block.
            ConfigurationProtocolFields.Add("customUnitFac1", new F30Double(this, 112, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customUnitFac2", new F30Double(this, 113, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customUnitFac3", new F30Double(this, 114, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customUnitFac4", new F30Double(this, 115, SecurityLevel.Normal, SecurityLevel.Normal));
            ConfigurationProtocolFields.Add("customUnitFac5", new F30Double(this, 116, SecurityLevel.Normal, SecurityLevel.Normal));
            // Each channel lookup has its own try, so a missing P1 does not stop P2 or the later
            // channels from being configured.
            try
            {
                // P1 and P2 use different parameter numbers (52, 53) and index pairs (0 and 1, 2
                // and 3) with the same flag.
                channels["P1"].ConfigFields.Add("offset", new FZero(this, 52, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch(KeyNotFoundException) { }
            try
            {
                channels["P2"].ConfigFields.Add("offset", new FZero(this, 53, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch(KeyNotFoundException) { }
            try
            {
                // When Analog 1 is missing, the lookup throws before any Add, so either all six
                // fields are added or none.
                channels["Analog 1"].ConfigFields.Add("offset", new F30Double(this, 68, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("gain", new F30Double(this, 69, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("pressureMinSignal", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("pressureMaxSignal", new F30Double(this, 93, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("analogueMinSignal", new F30Double(this, 94, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].ConfigFields.Add("analogueMaxSignal", new F30Double(this, 95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch(KeyNotFoundException) { }
            try
            {
                // Channels 6 and 7 both bind minValue and maxValue to parameters 80 and 81, so the
                // two channels point at the same two parameter numbers.
                channels[Channel.channelNrToStr(6, this)].ConfigFields.Add("minValue", new F30Double(this, 80, SecurityLevel.Admin, SecurityLevel.Normal));
                channels[Channel.channelNrToStr(6, this)].ConfigFields.Add("maxValue", new F30Double(this, 81, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch(KeyNotFoundException) { }
            try
            {
                channels[Channel.channelNrToStr(7, this)].ConfigFields.Add("minValue", new F30Double(this, 80, SecurityLevel.Admin, SecurityLevel.Normal));
                channels[Channel.channelNrToStr(7, this)].ConfigFields.Add("maxValue", new F30Double(this, 81, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch(KeyNotFoundException) { }
        }

        public override void ReadConfiguration(GarvizaProtocol bus)
        {
            // Analog 1 is stored under the name the AChannel reports once its number is set.
            AChannel channel = new AChannel(this);
            channel.Number = Channel.ChannelNameToNr("Analog 1");
            Channels.Add(channel.Name, channel);
            //Kanal 6 und 7 werden immer hinzugefügt. Auch wenn sie noch nicht vorhanden sind.
            try
            {
                PChannel pc = new PChannel(this);
                pc.Number = 6;
                // An existing entry of the same name is replaced rather than added again, so this
                // step does not fail on a repeated run and the new PChannel takes its place.
                if(channels.ContainsKey(pc.Name))
                {
                    channels[pc.Name] = pc;
                }
                else
                {
                    channels.Add(pc.Name, pc);
                }
            }
            catch(Exception e)
            {
                // Failures are logged with exception type and message, and the method goes on, so
                // one failing channel does not stop the other or the fields below.
                log.log(LogLevel.error, "Error adding channel 6:" + e.GetType() + "->" + e.Message);
            }

            try
            {
                PChannel pc = new PChannel(this);
                pc.Number = 7;
                if(channels.ContainsKey(pc.Name))
                {
                    channels[pc.Name] = pc;
                }
                else
                {
                    channels.Add(pc.Name, pc);
                }
            }
            catch(Exception e)
            {
                log.log(LogLevel.error, "Error adding channel 7:" + e.GetType() + "->" + e.Message);
            }

            // GenerateHash reads exactly these five keys, so renaming or dropping one makes the
            // hash an empty string.
            ConfigurationProtocolFields.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Admin));
            ConfigurationProtocolFields.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Admin));
        }

        protected override string GenerateHash()
        {
            try
            {
                // The order of concatenation is part of the result: swapping two fields gives a
                // different hash for the same values.
                string s = ConfigurationProtocolFields["P1D_C"].ToString()
                    + ConfigurationProtocolFields["P1C_C"].ToString()
                    + ConfigurationProtocolFields["P1B_D"].ToString()
                    + ConfigurationProtocolFields["P1B_C"].ToString()
                    + ConfigurationProtocolFields["abdt"].ToString();
                // ASCII encoding turns any non-ASCII character into '?' before hashing. MD5 yields
                // 16 bytes, which KUtil.ArrayToString converts, with any spaces then removed.
                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.ASCII.GetBytes(s))).Replace(" ", "");
            }
            catch(Exception) { }
            // Any exception ends here with an empty string, for example a key that is missing
            // because ReadConfiguration has not run.
            return "";
        }
    }
}
