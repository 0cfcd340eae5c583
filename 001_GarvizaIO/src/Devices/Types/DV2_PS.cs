/*
 * Builds on DV2 and overwrites the Type that DV2 sets with dV_2PS, because the base constructor
 * runs first; the parameterless form passes zeros and empty configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type dV-2 PS.</summary>
    public class DV2_PS : DV2
    {
        public DV2_PS(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.dV_2PS;
        }

        public DV2_PS() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
