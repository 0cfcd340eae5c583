/*
 * Builds on K114 and overwrites the K114 Type with K114_BT, as the base constructor runs first;
 * the parameterless form passes zeros and empty configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type K114 BT.</summary>
    public class K114_BT : K114
    {
        public K114_BT(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.K114_BT;
        }

        public K114_BT() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
