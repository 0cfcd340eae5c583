/*
 * Marks a Device as dV_2 after the base constructor runs; the parameterless form passes zero year,
 * week, class and group and an empty port configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type dV-2.</summary>
    public class DV2 : Device
    {
        public DV2(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.dV_2;
        }

        public DV2() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
