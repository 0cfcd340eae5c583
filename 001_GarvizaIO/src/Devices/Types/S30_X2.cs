/*
 * Models the S-30X2 device as an S30. The S30 constructor runs first and sets Type to S30X, and
 * this constructor then overwrites it with S30X2.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>Device type S-30X2.</summary>
    public class S30_X2 : S30
    {
        public S30_X2(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            Type = TypeName.S30X2;
        }

        public S30_X2() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
    }
}
