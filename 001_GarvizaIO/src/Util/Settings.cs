using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Garviza.IO.Util
{
    /// <summary>
    /// Named values of a device, channel or measurement; Entries carries them through XML.
    /// </summary>
    public class Settings
    {
        [XmlIgnore]
        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public DictionaryEntry[] Entries
        {
            get { return Data.Select(d => new DictionaryEntry(d.Key, d.Value)).ToArray(); }
            set
            {
                Data.Clear();
                foreach (var entry in value)
                {
                    Data[(string)entry.Key] = entry.Value;
                }
            }
        }

        public void Set(string key, object value)
        {
            Data[key] = value;
        }

        public string GetStr(string key, string defaultValue)
        {
            return Data.TryGetValue(key, out var value) ? Convert.ToString(value) : defaultValue;
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return Data.TryGetValue(key, out var value) ? Convert.ToBoolean(value) : defaultValue;
        }

        public long GetLong(string key, long defaultValue)
        {
            return Data.TryGetValue(key, out var value) ? Convert.ToInt64(value) : defaultValue;
        }
    }

    public class SerializeFunctions
    {
        public static SerializeFunctions Inst { get; } = new SerializeFunctions();

        /// <summary>XmlSerializer cannot write dictionaries; their pairs go as a list.</summary>
        public List<DictionaryEntry> DictionarytoList<TK, TV>(Dictionary<TK, TV> dictionary)
        {
            return dictionary.Select(d => new DictionaryEntry(d.Key, d.Value)).ToList();
        }
    }

    public enum SecurityLevel
    {
        Normal = 0,
        Professional = 1,
        Admin = 2
    }

    /// <summary>The access level of the user; Normal unless raised.</summary>
    public class Security
    {
        public static Security Instance { get; } = new Security();

        public SecurityLevel Level { get; set; } = SecurityLevel.Normal;
    }

    public class Translator
    {
        public static Translator Instance { get; } = new Translator();

        /// <summary>The text for key; this library ships no translations, so the default.</summary>
        public string translate(string key, string defaultText)
        {
            return defaultText;
        }
    }

    public class Unit
    {
        public Unit(string name, double factor)
        {
            Name = name;
            Factor = factor;
        }

        public string Name { get; }

        /// <summary>Value of 1 bar in this unit.</summary>
        public double Factor { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Turns pressures in bar into the unit the user selected (bar unless changed).</summary>
    public class UnitCalculator
    {
        public static UnitCalculator Instance { get; } = new UnitCalculator();

        public Unit SelectedUnit { get; set; } = new Unit("bar", 1);

        public double barToValue(double bar)
        {
            return bar * SelectedUnit.Factor;
        }
    }

    public enum LogLevel
    {
        debug,
        normal,
        error
    }

    public delegate void LogDelegate(Logentry entry);
}
