/*
 * Describes the Leo1.2 pressure device: the constructor chooses the device type from the group
 * number and sets up its unit names and alternative channel names. ReadSettings reads registers
 * over the bus and registers one protocol field per setting in ConfigurationProtocolFields. It
 * also adds calibration and min/max fields to channels that already exist. ReadConfiguration
 * creates channels 6 and 7 and the five fields that GenerateHash turns into an MD5 signature.
 * ReadConfiguration must therefore run before ReadSettings for the min/max fields to land on
 * channels 6 and 7, and before GenerateHash for it to return anything but an empty string.
 */
using System;
using System.Collections.Generic;
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Util;

namespace Garviza.IO.Devices.Types {
	/// <summary>
	/// Das Leo1.2 Gerät.
	/// </summary>
	public class Leo12:Device {

		/// <summary>
		/// Standardkonstruktor der Leo1.2-Klasse.
		/// </summary>
		/// <param name="dYear">Das Jahr des Devices</param>
		/// <param name="dWeek">Die Woche des Devices</param>
		/// <param name="dClass">Die Klasse des Devices</param>
		/// <param name="dGroup">Die Gruppe des Devices</param>
		public Leo12(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig) {

			// The group number alone picks the type: for example group 4 gives LeoJalvovia. Any
			// group other than 3, 4 or 6, including the 0 passed by the parameterless constructor,
			// falls back to LEO1_2.
			switch(dGroup) {

				case 3:
					Type = TypeName.LeoTorronix;
					break;
				case 4:
					Type = TypeName.LeoJalvovia;
					break;
				case 6:
					Type = TypeName.LeoBelnelin;
					break;
				default:
					Type = TypeName.LEO1_2;
					break;
			}

			TempIntervalTic=1;

			// Seven entries, the same count as the seven lockUnit flags read from register 0x07 in
			// ReadSettings.
			startupUnits=new List<string>() {"Bar", "mBar/hPa", "kPa", "MPa", "PSI", "-", "kp/cm2"};

			// Checking by value keeps a second constructor run on shared state from adding the
			// same name twice.
			if(!alternativeChannelNames.ContainsValue("P1 Min")) {
				alternativeChannelNames.Add(6, "P1 Min");
			}
			if(!alternativeChannelNames.ContainsValue("P1 Max")) {
				alternativeChannelNames.Add(7, "P1 Max");
			}
		}

		/// <summary>
		/// Parameterloser Konstruktor des Leo1.2-Geräts.
		/// </summary>
		public Leo12() : this(0, 0, 0, 0, new Dictionary<string, object>()) {
		}

		/// <summary>
		/// Liest die Geräteparameter vom Leo per <paramref name="bus"></paramref>.
		/// </summary>
		/// <param name="bus">Der Bus, auf dem der Leo angeschlossen ist.</param>
		public override void ReadSettings(GarvizaProtocol bus) {

			// Only these characters are passed to the unit-name fields below, so a custom unit
			// name is limited to this set.
			List<char> validChars=new List<char>() {'1', '2', '3', '4', '5', '6', '7', '8', '9', '0',

			                                         'A', 'b', 'c', 'C', 'd', 'E', 'F', 'G', 'h', 'H', 'J', 'L', 'n', 'o', 'p', 'r', 's', 't', 'u', 'U', 'Z',

			                                         '%', '°', '-', '`', ' '
			                                        };

			//0x02
			var s=bus.F100(address, 0x02);
			// Each F100 call returns the raw buffer of one register. Every field built from that
			// buffer picks its own part by index, here indices 2 and 3 of register 0x02.
			ConfigurationProtocolFields.Add("temperaturMeasureIntervall", new FByte(this, s, (byte)0x02, 2,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("cnt_Tcomp", new FByte(this, s, (byte)0x02, 3,
			                                SecurityLevel.Admin, SecurityLevel.Normal));


			//0x03
			s=bus.F100(address, 0x03);
			// Unlike the other fields, this one receives only the single byte s[1], not the whole
			// buffer.
			ConfigurationProtocolFields.Add("tCompP1Channel", new F100Nibble(this, (byte)s[1], (byte)0x03,
			                                1, false, SecurityLevel.Admin, SecurityLevel.Normal));

			//0x04
			s=bus.F100(address, 0x04);
			// pScale is built from indices 0x0 and 0x1 of register 0x04's buffer, and batLow is
			// also built from index 0 of that same buffer.
			ConfigurationProtocolFields.Add("pScale", new FuInt16(this, s, (byte)0x04, 0x0, 0x1,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("batLow", new FByte(this, s, (byte)0x04, 0,
			                                SecurityLevel.Admin, SecurityLevel.Normal));


			//0x05
			s=bus.F100(address, 0x05);
			VarGroups.Add("lock");
			// The eight lock flags share register 0x05's buffer and the first index 0, and differ
			// only in the last argument, 0 to 7. They are added between the "lock" and "onOff"
			// entries of VarGroups.
			ConfigurationProtocolFields.Add("lockFunctionMin", new F100Boolean(this, s, (byte)0x05, 0, 0,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionReset", new F100Boolean(this, s, (byte)0x05, 0, 1,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionOff", new F100Boolean(this, s, (byte)0x05, 0, 2,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionMano", new F100Boolean(this, s, (byte)0x05, 0, 3,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionPeak", new F100Boolean(this, s, (byte)0x05, 0, 4,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionZeroSet", new F100Boolean(this, s, (byte)0x05, 0, 5,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionZeroRes", new F100Boolean(this, s, (byte)0x05, 0, 6,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockFunctionCont", new F100Boolean(this, s, (byte)0x05, 0, 7,
			                                SecurityLevel.Admin, SecurityLevel.Normal));
			VarGroups.Add("onOff");

			//0x07-0x0D
			s=bus.F100(address, 0x07);
			// Register 0x07 carries the start-up unit, the power-down value and the seven unit
			// lock flags, all at Normal security, unlike the Admin-level fields above.
			ConfigurationProtocolFields.Add("startupUnit", new FByte(this, s, (byte)0x07, 0x0,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("powerDown", new FByte(this, s, (byte)0x07, 0x4,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			// These seven flags use first index 1 and last index 0 to 6, in the same order as the
			// entries of startupUnits.
			ConfigurationProtocolFields.Add("lockUnitBar", new F100Boolean(this, s, (byte)0x07, 1, 0,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockUnitmBar", new F100Boolean(this, s, (byte)0x07, 1, 1,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockUnitKPa", new F100Boolean(this, s, (byte)0x07, 1, 2,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockUnitMPa", new F100Boolean(this, s, (byte)0x07, 1, 3,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockUnitPSI", new F100Boolean(this, s, (byte)0x07, 1, 4,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockUnitUser", new F100Boolean(this, s, (byte)0x07, 1, 5,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("lockUnitkpcm2", new F100Boolean(this, s, (byte)0x07, 1, 6,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			s=bus.F100(address, 0x09);
			// Each of the five custom unit names comes from its own register, 0x09 to 0x0D, read
			// just before it is used. All five use the same index arguments and the validChars
			// list.
			ConfigurationProtocolFields.Add("unitName1", new F100String(this, s, (byte)0x09, 0x0, 0x3, 0xFF, validChars,
			                                SecurityLevel.Normal, SecurityLevel.Normal));

			s=bus.F100(address, 0x0A);
			ConfigurationProtocolFields.Add("unitName2", new F100String(this, s, (byte)0x0A, 0x0, 0x3, 0xFF, validChars,
			                                SecurityLevel.Normal, SecurityLevel.Normal));

			s=bus.F100(address, 0x0B);
			ConfigurationProtocolFields.Add("unitName3", new F100String(this, s, (byte)0x0B, 0x0, 0x3, 0xFF, validChars,
			                                SecurityLevel.Normal, SecurityLevel.Normal));

			s=bus.F100(address, 0x0C);
			ConfigurationProtocolFields.Add("unitName4", new F100String(this, s, (byte)0x0C, 0x0, 0x3, 0xFF, validChars,
			                                SecurityLevel.Normal, SecurityLevel.Normal));

			s=bus.F100(address, 0x0D);
			ConfigurationProtocolFields.Add("unitName5", new F100String(this, s, (byte)0x0D, 0x0, 0x3, 0xFF, validChars,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			// The five custom-unit factors take no bus buffer, only an address from 0x70 to 0x74,
			// so no F100 read precedes them.
			ConfigurationProtocolFields.Add("customUnitFac1", new F30Double(this, 0x70,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("customUnitFac2", new F30Double(this, 0x71,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("customUnitFac3", new F30Double(this, 0x72,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("customUnitFac4", new F30Double(this, 0x73,
			                                SecurityLevel.Normal, SecurityLevel.Normal));
			ConfigurationProtocolFields.Add("customUnitFac5", new F30Double(this, 0x74,
			                                SecurityLevel.Normal, SecurityLevel.Normal));

			// Kalibrier-Parameter
			try {
				// The calibration fields need Professional level for both security arguments. If
				// there is no channel "P1", the KeyNotFoundException is swallowed and none of the
				// fields that follow the failing lookup are added.
				channels["P1"].ConfigFields.Add("calibrationOffset", new F30Double(this, 0x40, SecurityLevel.Professional, SecurityLevel.Professional));
				channels["P1"].ConfigFields.Add("gain", new F30Double(this, 0x41, SecurityLevel.Professional, SecurityLevel.Professional));
				channels["P1"].ConfigFields.Add("offset", new FZero(this, 0x34, 0x0, 0x1,
				                                true, SecurityLevel.Normal, SecurityLevel.Normal));
			} catch(KeyNotFoundException) {
			}

			// Min/Max-Tracker Controllung
			try {
				// Channel numbers are turned into names with channelNrToStr, so the lookup also
				// works when alternative names apply. Both channels get fields at the same
				// addresses, 0x50 and 0x51, but as separate objects.
				channels[Channel.channelNrToStr(6, this)].ConfigFields.Add("minValue", new F30Double(this, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
				channels[Channel.channelNrToStr(6, this)].ConfigFields.Add("maxValue", new F30Double(this, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));

			} catch(KeyNotFoundException) {
			}
			// A separate try block means a missing channel 6 does not stop channel 7 from
			// receiving its min/max fields.
			try {
				channels[Channel.channelNrToStr(7, this)].ConfigFields.Add("minValue", new F30Double(this, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
				channels[Channel.channelNrToStr(7, this)].ConfigFields.Add("maxValue", new F30Double(this, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));
			} catch(KeyNotFoundException) {
			}
		}

		/// <summary>
		/// Liest die Kanalkonfigurationsparameter vom Gerät per <paramref name="bus"></paramref>.
		/// </summary>
		/// <param name="bus">Der Bus, auf dem der Leo angeschlossen ist.</param>
		public override void ReadConfiguration(GarvizaProtocol bus) {
			// Channels
			PChannel ch;
			// Channel 6 is built as a PChannel, and its Name, not the number, is the dictionary
			// key.
			try {
				ch=new PChannel(this) {
					Number=6
				};
				// Replacing an entry with the same name lets a repeated call refresh the channel
				// instead of failing on a duplicate key.
				if(channels.ContainsKey(ch.Name)) {
					channels[ch.Name]=ch;
				} else {
					channels.Add(ch.Name, ch);
				}
			} catch(Exception e) {
				// Errors are only logged, with the exception type and message, so
				// ReadConfiguration carries on to channel 7 and the fields below.
				log.log(LogLevel.error, "Error adding channel 6:"+e.GetType()+"->"+e.Message);
			}

			try {
				ch=new PChannel(this) {
					Number=7
				};
				if(channels.ContainsKey(ch.Name)) {
					channels[ch.Name]=ch;
				} else {
					channels.Add(ch.Name, ch);
				}
			} catch(Exception e) {
				log.log(LogLevel.error, "Error adding channel 7:"+e.GetType()+"->"+e.Message);
			}


			// Must be different in all instruments:
			ConfigurationProtocolFields.Add("P1D_C", new F30Double(this, 0x15, SecurityLevel.Admin, SecurityLevel.Admin));
			ConfigurationProtocolFields.Add("P1C_C", new F30Double(this, 0x19, SecurityLevel.Admin, SecurityLevel.Admin));
			ConfigurationProtocolFields.Add("P1B_D", new F30Double(this, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
			ConfigurationProtocolFields.Add("P1B_C", new F30Double(this, 0x1D, SecurityLevel.Admin, SecurityLevel.Admin));
			ConfigurationProtocolFields.Add("abdt", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Admin));
		}

		/// <summary>
		/// Generiert eine Geräte-Signatur anhand der ProtocolFields für das Config-Backup.
		/// </summary>
		/// <returns>Den HASH</returns>
		protected override string GenerateHash() {
			try {
				string hs;
				// The five field strings are concatenated in a fixed order with no separator.
				// Reordering them, or a change in any field's ToString output, changes the
				// resulting hash.
				hs=ConfigurationProtocolFields["P1D_C"].ToString()
				   +ConfigurationProtocolFields["P1C_C"].ToString()+ConfigurationProtocolFields["P1B_D"]
				   .ToString()+ConfigurationProtocolFields["P1B_C"].ToString()+ConfigurationProtocolFields["abdt"].ToString();
				// The text is encoded as ASCII, so any non-ASCII character becomes '?'. That byte
				// array is hashed with MD5 and turned into a string by KUtil.ArrayToString, and
				// all spaces are then removed from the result.
				return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider()
				                           .ComputeHash(System.Text.Encoding.ASCII.GetBytes(hs))).Replace(" ", "");
			} catch(Exception) {
			}
			// Reached whenever anything above throws, for example when ReadConfiguration has not
			// yet added these fields. The empty string then stands in for the signature.
			return "";
		}

	}

}
