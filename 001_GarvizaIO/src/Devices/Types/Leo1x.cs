/*
 * Marks a Device as LEO1x after the base constructor runs; the parameterless constructor forwards
 * zero year, week, class, group and an empty port configuration.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type LEO 1x.</summary>
    public class Leo1x : Device
    {
        public Leo1x(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.LEO1x;
        }

        public Leo1x() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
