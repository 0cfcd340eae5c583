/*
 * Builds on DV2 and replaces the dV_2 Type with dV_2_Radtke, since DV2's constructor runs first;
 * the parameterless constructor supplies zeros and an empty port configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type dV-2 Radtke.</summary>
    public class DV2_Radtke : DV2
    {
        public DV2_Radtke(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.dV_2_Radtke;
        }

        public DV2_Radtke() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
