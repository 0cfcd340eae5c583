/*
 * Demonstrates Akima spline interpolation, first on five hard-coded points evaluated at 1.2 and
 * 4.2. It then uses measurements read from measurementData1.json, whose timestamps Scaler2 turns
 * into millisecond x values so their uneven spacing is kept. The same data then feeds
 * InterpolationWrapper, including a date that may lie outside the measured range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using MathNet.Numerics.Interpolation;

namespace InterpolationExample
{
    class Program
    {
        static void Main(string[] args)
        {
           // https://github.com/mathnet/mathnet-numerics/blob/master/src/Numerics/Interpolation/CubicSpline.cs

            Console.WriteLine("Hello World!");

            // original 
            var x = new double[] { 1, 2.5, 3.3, 4, 5 };
            var y = new double[] { 10, 20, 15, 12, 8 };

            var cs = CubicSpline.InterpolateAkimaSorted(x, y);

            var resultAt12 = cs.Interpolate(1.2);
            var resultAt42 = cs.Interpolate(4.2);

            Console.WriteLine($"{resultAt12} und {resultAt42}");

            // intervallgrenzen 
            var jsonString = File.ReadAllText("measurementData1.json");

            // versuch: 
            var  waterji = (Rootobject)new DataContractJsonSerializer(typeof(Rootobject)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonString)));

            // -> x wird fuer ungleiche abstände mit timestamps: 
            var ji = new List<(double, double)>(waterji.values.Length);
            var x2 = waterji.values[0].time; 
            var y2 = waterji.values[waterji.values.Length - 1].time;

            var scaler2 = new Scaler2(x2,y2);
            // InterpolateAkimaSorted needs ascending x values, so the JSON values are expected in
            // time order.
            foreach (var val in waterji.values ) {
                var x3 = scaler2.Scale(val.time);
                var y3 = val.value; 
                ji.Add((x3, y3));
            }
            x = ji.Select(a => a.Item1).ToArray();
            y = ji.Select(a => a.Item2).ToArray();

            var csji = CubicSpline.InterpolateAkimaSorted(x, y);

            var miji123 = scaler2.Scale(new DateTime(2021, 2, 1, 0, 0, 0, DateTimeKind.Utc));
            csji.Interpolate(miji123);

            var miji = scaler2.Scale(new DateTime(2021, 1, 24, 17, 0, 0, DateTimeKind.Utc));
            csji.Interpolate(miji);

            // wrapper 
            var wrapper = new InterpolationWrapper(x, y);
            // The wrapper constructor throws if the file holds fewer than six values, since each
            // of its splines is fitted on six neighbours.
            wrapper.InterpolateValue(miji123);
            wrapper.InterpolateValue(miji);
           
            // If this date precedes the first measurement, the wrapper takes its below-range
            // branch instead of the six-neighbour window.
            var somethingOutOfScope = scaler2.Scale(new DateTime(2021, 01, 1, 0, 0, 0, DateTimeKind.Utc)); 
            wrapper.InterpolateValue(somethingOutOfScope);

            Console.WriteLine("Hello World!");
        }
    }
}
