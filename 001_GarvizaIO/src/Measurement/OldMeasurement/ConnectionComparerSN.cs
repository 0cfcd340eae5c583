/*
 * Orders connections by device name, numerically when both names parse as long integers and by
 * string comparison otherwise, then by channel number within one device.
 */
using System.Collections.Generic;

namespace Garviza.IO.Measurement.OldMeasurement
{
    public class ConnectionComparerSN<T> : IComparer<T> where T : IConnection
    {
        public int Compare(T x, T y)
        {
            long sn1, sn2 = 0;
            if (long.TryParse(x.MeasureDevice.Name, out sn1) && long.TryParse(y.MeasureDevice.Name, out sn2))
            {
                if (sn1 > sn2)
                    return 1;
                if (sn2 > sn1)
                    return -1;
                return x.Number - y.Number;
            }
            if (x.MeasureDevice.Name == y.MeasureDevice.Name)
                return x.Number - y.Number;
            // The names differ and at least one of them is not numeric, so they are compared as
            // strings in the current culture.
            return x.MeasureDevice.Name.CompareTo(y.MeasureDevice.Name);
        }
    }
}
