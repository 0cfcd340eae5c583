/*
 * Marks a Device as K114 once the base constructor has run; the parameterless constructor forwards
 * zero year, week, class and group with an empty port configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type K114 (converter, fixed channels).</summary>
    public class K114 : Device
    {
        public K114(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.K114;
        }

        public K114() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
