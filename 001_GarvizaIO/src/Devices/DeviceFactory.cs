/*
 * Builds device objects for transmitters on a Garviza protocol link and checks whether known
 * devices still answer. The connection-based CreateTransmitter opens the port under a lock and
 * takes the first four bytes of an F48 or F48I reply. It passes them to the numeric
 * CreateTransmitter, which picks a Device subclass. It then sets the device address, adds
 * measurement channels and their limit fields, and reads the serial number, the configuration and,
 * optionally, the settings. IsOnline uses the same F48/F48I choice against an existing device, and
 * all access goes through one lazily created instance.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Garviza.IO.Communication;
using Garviza.IO.Communication.Exceptions;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Util;

#endregion

namespace Garviza.IO.Devices
{
    /// <summary>
    /// The constructor is private, so Instance is the only way in. Both protocol-based
    /// CreateTransmitter overloads end in the same worker overload.
    /// </summary>
    public class DeviceFactory
    {
        // get an instance of the security controller
        private readonly Security _access;
        /// <summary>
        /// Each failed identification attempt, each settings failure and each exception that makes
        /// CreateTransmitter return null is written here at error level. The chosen device type is
        /// written at debug level.
        /// </summary>
        private readonly LogEntries _log;

        /// <summary>
        ///     singleton instance
        /// </summary>
        private static DeviceFactory _instance;

        /// <summary>
        /// Created on the first read and then reused for every later call.
        /// </summary>
        public static DeviceFactory Instance => _instance ?? (_instance = new DeviceFactory());

        private DeviceFactory()
        {
            // Both collaborators are fetched once here, so every later level check reads this same
            // Security object.
            _access = Security.Instance;
            _log = LogEntries.Instance;
        }

        /// <summary>
        /// Maps the class and group bytes to a device type; year and week are only passed on to the
        /// constructor. Class is tested first, then group. Any pair that does not match, such as
        /// class 0x05 with group 0x09, falls through to a plain Device instead of failing. Example:
        /// class 0x0B with group 0x06 gives DV2_Radtke, while group 0x03 in the same class gives
        /// DV2.
        /// </summary>
        public Device CreateTransmitter(int dClass, int dGroup, int year, int week,
            Dictionary<string, object> comConfig)
        {
            if (dClass == 0x05)
            {
                if (dGroup == 0x05)
                {
                    return new DCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x06)
                {
                    return new DCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x07)
                {
                    return new DCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x08)
                {
                    return new DCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x14)
                {
                    return new S30(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x15)
                {
                    return new S30_X2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x0A)
                {
                    return new DCX_CTD(year, week, dClass, dGroup, comConfig);
                }
            }
            else if (dClass == 0x07)
            {
                if (dGroup == 0x00)
                {
                    return new Leo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x01)
                {
                    return new Leo3(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x02)
                {
                    return new Leo3(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x03)
                {
                    return new Leo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x04)
                {
                    return new Leo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x05)
                {
                    return new Leo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x06)
                {
                    return new Leo12(year, week, dClass, dGroup, comConfig);
                }
            }
            else if (dClass == 0x0A)
            {
                if (dGroup == 0x00)
                {
                    return new Leo1x(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x01)
                {
                    return new Leo1x(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x02)
                {
                    return new LeoRecord(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x05)
                {
                    return new Lex1(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x06)
                {
                    return new Lex1(year, week, dClass, dGroup, comConfig);
                }
            }
            else if (dClass == 0x0B)
            {
                if (dGroup == 0x00)
                {
                    return new DV2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x03)
                {
                    return new DV2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x05)
                {
                    return new DV2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x06)
                {
                    return new DV2_Radtke(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x0A)
                {
                    return new DV2_PS(year, week, dClass, dGroup, comConfig);
                }
            }
            else if (dClass == 0x0C && dGroup == 0x01)
            {
                return new DV22_PP(year, week, dClass, dGroup, comConfig);
            }
            else if (dClass == 0x0F && dGroup == 0x01)
            {
                return new Castello(year, week, dClass, dGroup, comConfig);
            }
            else if (dClass == 0x14)
            {
                // A single | on two bools evaluates both comparisons but gives the same result as
                // ||. So groups 0x01 and 0x02 both give K114.
                if (dGroup == 0x01 | dGroup == 0x02)
                {
                    return new K114(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 0x05)
                {
                    return new K114_BT(year, week, dClass, dGroup, comConfig);
                }
            }
            else if (dClass == 0x1E && dGroup == 0x01)
            {
                return new Leo5(year, week, dClass, dGroup, comConfig);
            }
            // Fallback for every unmatched pair, so this method never returns null. An
            // unrecognised device can be told apart because its exact type is Device.
            return new Device(year, week, dClass, dGroup, comConfig);
        }

        /// <summary>
        /// Returns true when the device answers F48 or F48I and, if requested, reports the expected
        /// serial number through F69. A timeout or CRC failure counts as offline. Any other
        /// exception is not caught here and reaches the caller. The identification reply is
        /// discarded; only whether the call completes matters.
        /// </summary>
        public bool IsOnline(Device t, bool isSerialNumberCheckNeeded)
        {
            try
            {
                // With the serial check, the probe goes to the device's own address. Without it,
                // the probe goes to 250, so the only thing tested is that something answered.
                if (isSerialNumberCheckNeeded)
                {
                    // F48I needs both level 2 or higher and the file below, as in
                    // CreateTransmitter.
                    if ((int) _access.Level >= 2 &&
                        File.Exists("garviza_secure.bmp"))
                    {
                        t.GarvizaCom.F48I(t.Address); //Fct48
                    }
                    else
                    {
                        t.GarvizaCom.F48(t.Address); //Fct48
                    }
                }
                else // broadcast address
                {
                    if ((int) _access.Level >= 2 &&
                        File.Exists("garviza_secure.bmp"))
                    {
                        t.GarvizaCom.F48I(250); //Fct48
                    }
                    else
                    {
                        t.GarvizaCom.F48(250); //Fct48
                    }
                }
                if (isSerialNumberCheckNeeded)
                {
                    // Compares against the serial number stored when the device was created. A
                    // different unit at the same address answers F48 but fails here and counts as
                    // offline.
                    if (t.GarvizaCom.F69(t.Address) == t.SerialNumber) //check serialNumber
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (crcException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new transmitter-Object for the specified GarvizaProtocol.
        /// </summary>
        /// <param name="con">The communication protocol</param>
        /// <param name="comConfig">A dictionary containing the config-Options for the com-port</param>
        /// <param name="address">The RS485-address of the device</param>
        /// <returns>the newly created Transmitter-Object</returns>
        public Device CreateTransmitter(GarvizaProtocol con, Dictionary<string, object> comConfig, byte address)
        {
            // Always reads settings too, so a ReadSettings failure makes this overload return
            // null.
            return CreateTransmitter(con, comConfig, address, true);
        }

        /// <summary>
        /// Creates a new transmitter-Object for the specified GarvizaProtocol.
        /// </summary>
        /// <param name="con">The communication protocol</param>
        /// <param name="comConfig">A dictionary containing the config-Options for the com-port</param>
        /// <param name="address">The RS485-address of the device</param>
        /// <param name="readSettings">whether the device settings are read as well</param>
        /// <returns>the newly created Transmitter-Object</returns>
        public Device CreateTransmitter(GarvizaProtocol con, Dictionary<string, object> comConfig, byte address,
            bool readSettings)
        {
            // Stays null until an F48/F48I call succeeds. After that it holds the identification
            // reply and is later reused for the F100 reply.
            byte[] vals = null;
            try
            {
                var name = con.Com.Name;
                // Locks on the string object returned by Name, so factory calls that get the same
                // object cannot interleave setConfig, open and the reads below. The lock is
                // released on any return or exception, before the finally block runs close.
                lock (name)
                {
                    // The configuration is applied before open. open and the close in finally pass
                    // the same owner object, this.
                    con.Com.setConfig(comConfig); //PortConfig
                    con.Com.open(this);
                    // read class and group
                    var z = 0;
                    var success = false;
                    // Makes up to four attempts. Each CRC or timeout failure is logged and
                    // retried; any other exception leaves the loop and ends in the outer catch.
                    // Example: two timeouts and then a good reply leave z at 3 and success true.
                    while ((!success) && z < 4)
                    {
                        try
                        {
                            // The level and the file check are evaluated on every attempt, so each
                            // attempt uses the state at that moment.
                            if ((int) _access.Level >= 2 && File.Exists("garviza_secure.bmp"))
                            {
                                vals = con.F48I(address); //Fct48
                            }
                            else
                            {
                                vals = con.F48(address); //Fct48
                            }
                            success = true;
                        }
                        catch (crcException ex)
                        {
                            _log.log(LogLevel.error,
                                "Communication.createTransmitter(): " + ex.GetType() + " -> " + ex.Message);
                        }
                        catch (TimeoutException ex)
                        {
                            _log.log(LogLevel.error,
                                "Communication.createTransmitter(): " + ex.GetType() + " -> " + ex.Message);
                        }
                        z++;
                    }
                    // After four failed attempts this returns null, and the finally block still
                    // closes the port.
                    if (!success)
                    {
                        return null;
                    }

                    // create the transmitter
                    var trans = CreateTransmitter(vals[0], vals[1], vals[2], vals[3], con.Com.getConfigCopy());
                    _log.log(LogLevel.debug, "transmitter:" + trans.GetType());
                    // IsOnline later reads GarvizaCom from the device, so the device must hold
                    // this link.
                    trans.GarvizaCom = con;
                    trans.Online = true;

                    // the Leo controlloer return 250 as its address for all older versions
                    if (trans.Type == TypeName.LeoRecord && trans.IsSoftwareSmaller(6, 47))
                    {
                        trans.Address = 250;
                        address = 250;
                    }
                    else
                    {
                        trans.Address = address;
                        // When called with 250, F66 asks the device for its own address. Only
                        // trans.Address takes the answer; the local address stays 250, so F100 and
                        // F69 below still use 250. Example: if F66 returns 12, the device keeps 12
                        // while the reads go to 250. A reply of 0 or 255 is replaced by 250.
                        if (address == 250)
                        {
                            try
                            {
                                trans.Address = con.F66(address, 0); //Fct66
                            }
                            catch (Exception)
                            {
                                // Any F66 failure falls back to 250 and does not abort creation.
                                trans.Address = 250;
                                address = 250;
                            }
                            if (trans.Address > 250)
                            {
                                trans.Address = 250;
                            }
                            if (trans.Address == 0)
                            {
                                trans.Address = 250;
                            }
                        }
                    }
                    // get available channels
                    if (trans.GetType() == typeof(K114))
                    {
                        // Voltage
                        var c0 = new VoltageChannel(trans) {Number = 1, Unit = "V"};
                        // Channels are keyed by Name. Add throws on a duplicate key, and the outer
                        // catch turns that into a null result.
                        trans.Channels.Add(c0.Name, c0);
                        // Current
                        var c1 = new CurrentChannel(trans) {Number = 2, Unit = "mA"};
                        trans.Channels.Add(c1.Name, c1);
                        // Voltage
                        var c2 = new VoltageChannel(trans) {Number = 3, Unit = "V"};
                        trans.Channels.Add(c2.Name, c2);
                        // Voltage
                        var c3 = new VoltageChannel(trans) {Number = 4, Unit = "V"};
                        trans.Channels.Add(c3.Name, c3);
                    }
                    else if (trans.GetType().Equals(typeof(K114_BT)))
                    {
                        // Voltage
                        var c0 = new VoltageChannel(trans) {Number = 1, Unit = "V"};
                        trans.Channels.Add(c0.Name, c0);
                        // Current
                        var c1 = new CurrentChannel(trans) {Number = 2, Unit = "mA"};
                        trans.Channels.Add(c1.Name, c1);
                        // Voltage
                        var c2 = new VoltageChannel(trans) {Number = 3, Unit = "V"};
                        trans.Channels.Add(c2.Name, c2);
                        // Voltage
                        var c3 = new VoltageChannel(trans) {Number = 20, Unit = "V"};
                        // Differs from the K114 set only in the fourth channel, which is numbered
                        // 20 instead of 4.
                        trans.Channels.Add(c3.Name, c3);
                    }
                    else
                    {
                        // P1-P3
                        vals = con.F100(address, 2);
                        // The two bytes are ORed, so a bit set in either one enables the channel.
                        // Mask 7 keeps bits 0 to 2 for P channels, and mask 56 keeps bits 3 to 5
                        // for T channels, left unshifted so the loop indexes match. Example: 0x05
                        // and 0x08 give 0x0D, which yields P channels 0 and 2 and T channel 3.
                        var bitString = vals[0] | vals[1];
                        var pBits = bitString & 7;
                        var tBits = bitString & 56;
                        var bits = new BitArray(new[] {(byte)pBits});
                        for (byte y = 0; y <= 2; y++)
                        {
                            if (!bits[y])
                            {
                                continue;
                            }
                            // The channel number is the bit index, so P channels are numbered 0 to
                            // 2 and T channels 3 to 5.
                            var c0 = new PChannel(trans) {Number = y, Unit = "bar"};
                            trans.Channels.Add(c0.Name, c0);
                        }
                        // T1-T3
                        bits = new BitArray(new[] {(byte)tBits});
                        for (byte y = 3; y <= 5; y++)
                        {
                            if (!bits[y])
                            {
                                continue;
                            }
                            var c0 = new TChannel(trans) {Number = y, Unit = "°C"};
                            trans.Channels.Add(c0.Name, c0);
                        }
                        // Cond
                        if (trans.Type == TypeName.S30X2)
                        {
                            // Only the second F100 byte is used here. Its bit 7 adds conductivity
                            // channels 10 and 11.
                            bitString = vals[1];
                            bits = new BitArray(new[] {(byte)bitString});
                            if (bits[7])
                            {
                                var c0 = new ConductivityChannel(trans) {Number = 10, Unit = "ms/cm"};
                                trans.Channels.Add(c0.Name, c0);
                                var c1 = new ConductivityChannel(trans) {Number = 11, Unit = "ms/cm"};
                                trans.Channels.Add(c1.Name, c1);
                            }
                        }
                        // DCX_CTD always gets two conductivity channels and T channel 3, whatever
                        // the F100 bits say.
                        if (trans.Type == TypeName.DCX_CTD)
                        {
                            var c0 = new ConductivityChannel(trans) {Number = 10, Unit = "ms/cm"};
                            trans.Channels.Add(c0.Name, c0);
                            var c1 = new ConductivityChannel(trans) {Number = 11, Unit = "ms/cm"};
                            trans.Channels.Add(c1.Name, c1);
                            var c2 = new TChannel(trans) {Number = 3, Unit = "°C"};
                            // Indexer assignment replaces any entry already stored under c2's
                            // name, for instance one added by the bit loop, where Add would throw.
                            trans.Channels[c2.Name] = c2;
                        }
                    }

                    // read serial-number
                    trans.SerialNumber = con.F69(address); // Fct69
                    // read field-limits
                    if (trans.Channels.ContainsKey("P1"))
                    {
                        // Each channel present by name gets a min and a max field with consecutive
                        // identifiers, from 0x50/0x51 for P1 up to 0x58/0x59 for TOB2. Channels
                        // that are absent are skipped.
                        trans.Channels["P1"].ConfigFields.Add("minValue",
                            new F30Double(trans, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
                        trans.Channels["P1"].ConfigFields.Add("maxValue",
                            new F30Double(trans, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (trans.Channels.ContainsKey("P2"))
                    {
                        trans.Channels["P2"].ConfigFields.Add("minValue",
                            new F30Double(trans, 0x52, SecurityLevel.Admin, SecurityLevel.Normal));
                        trans.Channels["P2"].ConfigFields.Add("maxValue",
                            new F30Double(trans, 0x53, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (trans.Channels.ContainsKey("T"))
                    {
                        trans.Channels["T"].ConfigFields.Add("minValue",
                            new F30Double(trans, 0x54, SecurityLevel.Admin, SecurityLevel.Normal));
                        trans.Channels["T"].ConfigFields.Add("maxValue",
                            new F30Double(trans, 0x55, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (trans.Channels.ContainsKey("TOB1"))
                    {
                        trans.Channels["TOB1"].ConfigFields.Add("minValue",
                            new F30Double(trans, 0x56, SecurityLevel.Admin, SecurityLevel.Normal));
                        trans.Channels["TOB1"].ConfigFields.Add("maxValue",
                            new F30Double(trans, 0x57, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (trans.Channels.ContainsKey("TOB2"))
                    {
                        trans.Channels["TOB2"].ConfigFields.Add("minValue",
                            new F30Double(trans, 0x58, SecurityLevel.Admin, SecurityLevel.Normal));
                        trans.Channels["TOB2"].ConfigFields.Add("maxValue",
                            new F30Double(trans, 0x59, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    // get transmitter-configuration
                    trans.ReadConfiguration(con);
                    // get transmitter settings-configuration
                    if (readSettings)
                    {
                        try
                        {
                            // A settings failure discards the device: null is returned even though
                            // identification and configuration succeeded.
                            trans.ReadSettings(con);
                        }
                        catch (Exception ex)
                        {
                            _log.log(LogLevel.error,
                                "DeviceFactory.createTransmitter(): " + ex.GetType() + " -> " + ex.Message);
                            return null;
                        }
                    }
                    return trans;
                }
            }
            catch (Exception ex)
            {
                // Catches every exception from the whole sequence, including duplicate channel
                // keys and F100 or F69 failures. It logs the exception and returns null, so
                // callers see null rather than an exception.
                _log.log(LogLevel.error,
                    "DeviceFactory.createTransmitter(): " + ex.GetType() + " -> " + ex.Message);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the null returns and the successful return,
                // so close(this) pairs with open(this). It also runs if setConfig or open threw
                // first.
                con.Com.close(this);
            }
        }
    }
}
