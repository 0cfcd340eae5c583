/*
 * Marks a Device as Lex1 after the base constructor runs; the parameterless constructor forwards
 * zero year, week, class, group and an empty port configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type LEX 1.</summary>
    public class Lex1 : Device
    {
        public Lex1(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.Lex1;
        }

        public Lex1() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
