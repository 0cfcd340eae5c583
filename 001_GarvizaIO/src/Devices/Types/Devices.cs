/*
 * Presents several devices as one Device by merging their configuration fields and channels into
 * collection wrappers keyed like the members' own entries. addTransmitter appends a member,
 * creates each field or channel wrapper on first use and adds the member's item to it, and merges
 * calculations where the key is still free. removeTransmitter takes the member's items out and
 * drops wrappers left empty. Type checks and com-config changes are answered by walking the member
 * list.
 */
using Garviza.IO.Communication;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Devices.Types.ProtocolFieldsHelper;
using Garviza.IO.Util;
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
  /// <summary>Collection of several single devices. Wraps common calls</summary> 
  public class Devices : Device
  {
    /// <summary>
    /// Member devices in the order they were added.
    /// </summary>
    private readonly List<Device> coll;

    public Devices()
    {
      coll = new List<Device>();
    }

    public void addTransmitter(Device t)
    {
      coll.Add(t);

      // The wrapper adopts the com link of the last member added whose Interface is not null, so
      // later members overwrite earlier ones.
      if (t.GarvizaCom.Com.Interface != null)
      {
        garvizaCom = t.GarvizaCom;
        ComConfig = t.GarvizaCom.Com.getConfigCopy();
      }
      //build together from whats available
      foreach (var vars in t.ConfigurationProtocolFields)
      {
        if (!ConfigurationProtocolFields.ContainsKey(vars.Key))
          ConfigurationProtocolFields.Add(vars.Key, new ProtocolFieldCollection());

        (ConfigurationProtocolFields[vars.Key] as ProtocolFieldCollection).addVar(vars.Value);
      }

      foreach (var ch in t.Channels)
      {
        if (!channels.ContainsKey(ch.Key))
        {
          // The number and unit come from the first member that brings this key. Later members'
          // channels join without changing them.
          var tmpChannel = new ChannelCollection(this);
          tmpChannel.Number = ch.Value.Number;
          tmpChannel.Unit = ch.Value.Unit;
          channels.Add(ch.Key, tmpChannel);
        }
        (channels[ch.Key] as ChannelCollection).addChannel(ch.Value);
      }

      if (t.Calculations != null)
      {
        // Each member adds the entries whose keys are still free; the first member's entry wins.
        if (calculations == null)
          calculations = new Dictionary<int, string>();
        foreach (KeyValuePair<int, string> calc in t.Calculations)
          if (!calculations.ContainsKey(calc.Key))
            calculations.Add(calc.Key, calc.Value);
      }
    }

    public void removeTransmitter(Device t)
    {
      // The member's field and channel keys are expected to match those it had when added. Once a
      // wrapper's last item is removed, its key is dropped.
      coll.Remove(t);
      foreach (var vars in t.ConfigurationProtocolFields)
      {
        (ConfigurationProtocolFields[vars.Key] as ProtocolFieldCollection).removeVar(vars.Value);
        if ((ConfigurationProtocolFields[vars.Key] as ProtocolFieldCollection).ProtocolFields.Count == 0)
          ConfigurationProtocolFields.Remove(vars.Key);
      }

      foreach (var ch in t.Channels)
      {
        (channels[ch.Key] as ChannelCollection).removeChannel(ch.Value);
        if ((channels[ch.Key] as ChannelCollection).Coll.Count == 0)
          channels.Remove(ch.Key);
      }
    }

    public override bool hasChannel(System.Type channelType)
    {
      // Returns on the first channel wrapper of the requested type. An S30 member with
      // switchOutputEnabled decides by that flag, and an AChannel with a unit field is false when
      // the unit byte is 0. Any other match is true.
      foreach (var ch in channels.Values)
      {
        if ((ch as ChannelCollection).isType(channelType))
        {
          if (IsType(typeof(S30)) && ch.isType(typeof(SChannel)) && ch.ConfigFields.ContainsKey("switchOutputEnabled"))
          {
            if (ch.ConfigFields["switchOutputEnabled"].ToBoolean())
              return true;
            else
              return false;
          }
          else if (ch.isType(typeof(AChannel)) && ch.ConfigFields.ContainsKey("unit"))
          {
            if (ch.ConfigFields["unit"].ToByte() == 0)
              return false;
            else
              return true;
          }
          else
            return true;
        }
      }
      return false;
    }

    public override bool IsType(System.Type t)
    {
      // Only an exact runtime type match counts, so subclasses do not. An empty member list gives
      // false.
      foreach (var elem in coll)
      {
        if (elem.GetType() == t)
          return true;
      }

      return false;
    }

    public override void setComConfig(string key, object value)
    {
      // Each member gets the setting. The wrapper's own ComConfig is not changed here.
      foreach (var dev in coll)
        dev.setComConfig(key, value);
    }
  }
}
