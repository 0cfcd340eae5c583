/*
 * Describes one device type whose settings and configuration are read over a GarvizaProtocol bus
 * into named protocol fields, with a hash then derived from five of those fields. The constructor
 * picks the type name from the group number and sets up empty startup-unit and calculation
 * collections. ReadSettings calls F100 once and registers fields built from its raw result, twelve
 * custom value fields, and gain and offset fields on channels P1 and P2 when they exist.
 * ReadConfiguration adds the five coefficient fields and, when channels P2 and TOB2 both exist,
 * switches the type and rebuilds the channel dictionary so that a channel 0 is included.
 * GenerateHash depends on ReadConfiguration having added those five fields, and returns an empty
 * string otherwise.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Util;

namespace Garviza.IO.Devices.Types
{
  /// <summary>Definition of a DCX</summary> 
  public class DCX : Device
  {
    /// <summary>
    /// Basic device functionality. Reads channels etc.
    /// </summary>
    public DCX(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
    {
      Type = TypeName.DCX22;
      // Group 7 gives DCX18ECO, and any other group gives DCX22. This includes group 0 from the
      // parameterless constructor.
      if (dGroup == 7)
        Type = TypeName.DCX18ECO;

      TempIntervalTic = 1.0f;
      startupUnits = new List<string>();
      calculations = new Dictionary<int, string>();
    }

    /// <summary>
    /// Delegates with zeros and an empty com configuration, so the type starts as DCX22.
    /// </summary>
    public DCX()
      : this(0, 0, 0, 0, new Dictionary<string, object>())
    { }

    /// <summary>
    /// read device settings - needed to be overwritten
    /// </summary>
    public override void ReadSettings(GarvizaProtocol bus)
    {
      //read compensation etc settings
      var rawBytes = bus.F100(address, 3);

      // Both nibble fields take the same element rawBytes[1] with the same leading arguments and
      // differ only in the boolean argument.
      ConfigurationProtocolFields.Add("tCompP1Channel", new ProtocolFieldsHelper.F100Nibble(this, rawBytes[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("tCompP2Channel", new ProtocolFieldsHelper.F100Nibble(this, rawBytes[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Admin));
      // The boolean and masked-byte fields below receive the whole raw array with the same leading
      // arguments 3 and 2. They differ only in their last value.
      ConfigurationProtocolFields.Add("adaptiveFilter", new ProtocolFieldsHelper.F100Boolean(this, rawBytes, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("tempLowPasFilterEnabled", new ProtocolFieldsHelper.F100Boolean(this, rawBytes, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("overSamplingRatio", new ProtocolFieldsHelper.F100MaskedByte(this, rawBytes, 3, 2, 28, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("samplePerAverage", new ProtocolFieldsHelper.F100MaskedByte(this, rawBytes, 3, 2, 96, SecurityLevel.Admin, SecurityLevel.Admin));

      // The custom values map one-to-one onto addresses 100 to 111 and use Normal security, unlike
      // the Admin-level fields above.
      ConfigurationProtocolFields.Add("customValue1", new ProtocolFieldsHelper.F30Double(this, adr: 100, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue2", new ProtocolFieldsHelper.F30Double(this, adr: 101, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue3", new ProtocolFieldsHelper.F30Double(this, adr: 102, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue4", new ProtocolFieldsHelper.F30Double(this, adr: 103, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue5", new ProtocolFieldsHelper.F30Double(this, adr: 104, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue6", new ProtocolFieldsHelper.F30Double(this, adr: 105, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue7", new ProtocolFieldsHelper.F30Double(this, adr: 106, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue8", new ProtocolFieldsHelper.F30Double(this, adr: 107, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue9", new ProtocolFieldsHelper.F30Double(this, adr: 108, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue10", new ProtocolFieldsHelper.F30Double(this, adr: 109, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue11", new ProtocolFieldsHelper.F30Double(this, adr: 110, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      ConfigurationProtocolFields.Add("customValue12", new ProtocolFieldsHelper.F30Double(this, adr: 111, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));

      // A device without a P1 channel makes the lookup throw KeyNotFoundException, and the catch
      // skips both P1 fields. P1 gain uses address 65 and P1 offset uses address 64 with arguments
      // 0 and 1.
      try
      {
        channels["P1"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, adr: 65, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
        channels["P1"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, adr: 64,
          first: 0, second: 1, firstIsOne: true, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      }
      catch (KeyNotFoundException)
      {

      }

      // Channel P2 uses the next pair of addresses. Offset is at 66 with arguments 2 and 3, and
      // gain is at 67. If P2 is missing, the first lookup throws and neither field is added.
      try
      {
        channels["P2"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, adr: 66,
          first: 2, second: 3, firstIsOne: true, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
        channels["P2"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, adr: 67, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      }
      catch (KeyNotFoundException) { }
    }

    /// <summary>
    /// read additional device configuration - needed to bew overwritten
    /// </summary>
    public override void ReadConfiguration(GarvizaProtocol bus)
    {
      //read ABC settings
      ConfigurationProtocolFields.Add("P1D_C", new ProtocolFieldsHelper.F30Double(this, adr: 21, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      // Together with P1D_C above, these five coefficients are the only inputs of GenerateHash.
      // They are read and written at Admin level.
      ConfigurationProtocolFields.Add("P1C_C", new ProtocolFieldsHelper.F30Double(this, adr: 25, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("P1B_D", new ProtocolFieldsHelper.F30Double(this, adr: 28, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("P1B_C", new ProtocolFieldsHelper.F30Double(this, adr: 29, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("abdt", new ProtocolFieldsHelper.F30Double(this, adr: 99, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));

      // The channel rebuild only runs when both P2 and TOB2 exist. Otherwise the channel set is
      // left untouched.
      if (channels.ContainsKey("P2") && channels.ContainsKey("TOB2"))
      {
        // This replaces the type chosen in the constructor, even DCX18ECO for group 7.
        Type = TypeName.DCX22AA;
        if (!alternativeChannelNames.ContainsValue("P1-P2"))
          alternativeChannelNames.Add(0, "P1-P2");
        // A fresh dictionary is built, with the new channel 0 going in first. The existing
        // channels are then copied over it, so the device's own channels keep their entries.
        var tmpChannels = new Dictionary<string, Channel>();
        try
        {
          var p = new PChannel(this);
          p.Number = 0;
          if (tmpChannels.ContainsKey(p.Name))
            tmpChannels[p.Name] = p;
          else
            tmpChannels.Add(p.Name, p);
        }
        catch (System.Exception ex)
        {
          // If creating channel 0 fails, the error is logged and the rebuild continues with the
          // existing channels only.
          log.log(LogLevel.error, "Error adding channel 0:" + ex.GetType() + "->" + ex.Message);
        }

        foreach (var ch in channels.Values)
        {
          // An existing channel whose Name equals the new channel's Name takes its place.
          tmpChannels[ch.Name] = ch;
        }
        // The dictionary is refilled under each channel's Name. Keys in channels therefore end up
        // equal to the channel names.
        channels.Clear();
        foreach (var ch in tmpChannels.Values)
        {
          channels.Add(ch.Name, ch);
        }

      }
    }

    /// <summary>
    /// generate a unique hash from all important configuration settings
    /// </summary>
    /// <returns></returns>
    protected override string GenerateHash()
    {
      try
      {
        // The five values are joined with no separator, so only the combined text counts. For
        // example, fields printing "12" and "3" give the same input as "1" and "23". A missing key
        // throws here and falls through to the empty result.
        var concat = ConfigurationProtocolFields["P1D_C"].ToString() + ConfigurationProtocolFields["P1C_C"].ToString() + ConfigurationProtocolFields["P1B_D"].ToString() + ConfigurationProtocolFields["P1B_C"].ToString() + ConfigurationProtocolFields["abdt"].ToString();

        var md5 = new MD5CryptoServiceProvider();
        // The concatenation is hashed as ASCII bytes. Spaces are then removed from KUtil's text
        // form of the 16-byte MD5 result.
        var result = md5.ComputeHash(Encoding.ASCII.GetBytes(concat));
        return KUtil.ArrayToString(result).Replace(" ", "");
      }
      catch (System.Exception)
      {
      }

      // Reached when any step above throws. An empty string is the marker for a missing hash.
      return "";
    }

    public override void finishXmlDeserialisation()
    {
      // Adds nothing beyond the base class's finishing step.
      base.finishXmlDeserialisation();
    }
  }
}
