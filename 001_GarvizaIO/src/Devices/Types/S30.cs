/*
 * Models the S-30X device. The constructor hands the date, class, group and port settings to
 * Device and then sets Type; the parameterless one passes zeros and empty settings.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type S-30X.</summary>
    public class S30 : Device
    {
        public S30(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.S30X;
        }

        public S30() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
