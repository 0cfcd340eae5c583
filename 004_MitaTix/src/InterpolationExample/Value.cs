/*
 * One measurement sample: its timestamp and a single-precision reading.
 */
using System;

namespace InterpolationExample
{
    public class Value
    {
        public DateTime time { get; set; }
        public float value { get; set; }
    }
}
