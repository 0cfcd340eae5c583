/*
 * Describes a CTD variant of the device, which registers the same protocol fields as the DCX type,
 * using the same addresses and security levels. The constructor fixes the type to DCX_CTD and sets
 * the temperature interval and an empty startup-unit list. ReadSettings derives fields from one
 * F100 read and adds twelve custom value fields, plus gain and offset fields on P1 and P2 when
 * present. ReadConfiguration adds five coefficient fields and, if P2 and TOB2 both exist, rebuilds
 * the channel dictionary with an added channel 0 without changing the type name. GenerateHash
 * hashes those five fields and returns an empty string if any is absent.
 */
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Util;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Garviza.IO.Devices.Types
{
  /// <summary>Definition of a DCX CTD</summary> 
  public class DCX_CTD : Device
  {
    /// <summary>
    /// Basic device functionality. Reads channels etc.
    /// </summary>
    public DCX_CTD(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
    {
      // The type is the same for every group value, including the zeros passed by the
      // parameterless constructor.
      Type = TypeName.DCX_CTD;

      TempIntervalTic = 1.0f;
      startupUnits = new List<string>();
    }

    /// <summary>
    /// Chains to the main constructor with zeroed identifiers and an empty com configuration.
    /// </summary>
    public DCX_CTD()
      : this(0, 0, 0, 0, new Dictionary<string, object>())
    { }

    /// <summary>
    /// read device settings - needed to be overwritten
    /// </summary>
    public override void ReadSettings(GarvizaProtocol bus)
    {
      //read compensation etc settings
      var rawBytes = bus.F100(address, 3);

      // Both nibble fields read element 1 of the raw result with identical leading arguments. Only
      // the boolean argument tells them apart.
      ConfigurationProtocolFields.Add("tCompP1Channel", new ProtocolFieldsHelper.F100Nibble(this, rawBytes[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("tCompP2Channel", new ProtocolFieldsHelper.F100Nibble(this, rawBytes[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Admin));
      // These four fields take the whole raw array, always with arguments 3 and 2. Each is
      // distinguished by its last value.
      ConfigurationProtocolFields.Add("adaptiveFilter", new ProtocolFieldsHelper.F100Boolean(this, rawBytes, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("tempLowPasFilterEnabled", new ProtocolFieldsHelper.F100Boolean(this, rawBytes, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("overSamplingRatio", new ProtocolFieldsHelper.F100MaskedByte(this, rawBytes, 3, 2, 28, SecurityLevel.Admin, SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("samplePerAverage", new ProtocolFieldsHelper.F100MaskedByte(this, rawBytes, 3, 2, 96, SecurityLevel.Admin, SecurityLevel.Admin));

      // Addresses 100 to 111 hold customValue1 to customValue12 in order. These fields are open at
      // Normal security.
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

      // The catch turns a missing P1 channel into a silent skip of both P1 fields. Gain is at
      // address 65, and offset is at 64 with arguments 0 and 1.
      try
      {
        channels["P1"].ConfigFields.Add("gain", new ProtocolFieldsHelper.F30Double(this, adr: 65, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
        channels["P1"].ConfigFields.Add("offset", new ProtocolFieldsHelper.FZero(this, adr: 64,
                                        first: 0, second: 1, firstIsOne: true, rSec: SecurityLevel.Normal, wSec: SecurityLevel.Normal));
      }
      catch (KeyNotFoundException)
      {

      }

      // For P2, offset is at 66 with arguments 2 and 3, and gain is at 67. A failed P2 lookup on
      // the first line adds neither field.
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
      // Together with P1D_C above, these five fields feed GenerateHash. They are readable and
      // writable at Admin level.
      ConfigurationProtocolFields.Add("P1C_C", new ProtocolFieldsHelper.F30Double(this, adr: 25, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("P1B_D", new ProtocolFieldsHelper.F30Double(this, adr: 28, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("P1B_C", new ProtocolFieldsHelper.F30Double(this, adr: 29, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));
      ConfigurationProtocolFields.Add("abdt", new ProtocolFieldsHelper.F30Double(this, adr: 99, rSec: SecurityLevel.Admin, wSec: SecurityLevel.Admin));

      // Without both P2 and TOB2, ReadConfiguration only adds the five coefficient fields.
      if (channels.ContainsKey("P2") && channels.ContainsKey("TOB2"))
      {
        if (!alternativeChannelNames.ContainsValue("P1-P2"))
          alternativeChannelNames.Add(0, "P1-P2");
        // Channel 0 is placed first and the current channels are laid over it. Existing entries
        // therefore replace it on a name clash.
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
          // Channel creation errors are logged rather than thrown, so the rebuild still runs with
          // the old channels.
          log.log(LogLevel.error, "Error adding channel 0:" + ex.GetType() + "->" + ex.Message);
        }

        foreach (var ch in channels.Values)
        {
          // An existing channel with the same Name as the new channel 0 takes its place.
          tmpChannels[ch.Name] = ch;
        }
        // After clearing, every channel is re-added under its Name, so the dictionary keys match
        // the channel names.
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
        // The strings are concatenated without a delimiter. Different splits of the same text,
        // such as "12"+"3" and "1"+"23", hash alike. A missing field throws and leads to the empty
        // result.
        var concat = ConfigurationProtocolFields["P1D_C"].ToString() + ConfigurationProtocolFields["P1C_C"].ToString() + ConfigurationProtocolFields["P1B_D"].ToString() + ConfigurationProtocolFields["P1B_C"].ToString() + ConfigurationProtocolFields["abdt"].ToString();

        var md5 = new MD5CryptoServiceProvider();
        // The MD5 digest of the ASCII bytes is formatted by KUtil, and spaces are stripped from
        // the text.
        var result = md5.ComputeHash(Encoding.ASCII.GetBytes(concat));
        return KUtil.ArrayToString(result).Replace(" ", "");
      }
      catch (System.Exception)
      {
      }

      // The fallback result after any exception in the try block.
      return "";
    }

    public override void finishXmlDeserialisation()
    {
      // Only forwards to the base implementation.
      base.finishXmlDeserialisation();
    }
  }
}
