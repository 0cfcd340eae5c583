/*
 * Maps timestamps to double x values. Scaler places a time on a 0-to-100 scale across its
 * start-end span, computed in decimal. Scaler2 returns ticks divided by 10000, which is
 * milliseconds since DateTime.MinValue.
 */
using System;

namespace InterpolationExample
{
    public class Scaler
    {
        public Scaler(DateTime startDate, DateTime endDate)
        {
            _startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Utc);
            _endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Utc);

            _timeSpanInTicks = (_endDate - _startDate).Ticks;
        }

        public double Scale(DateTime valuesTime)
        {
            var tickValue = valuesTime.Ticks - _startDate.Ticks;

            // Example: with a ten-day span, a time 2.5 days after start gives 25, and times
            // outside the span fall below 0 or above 100. A zero span makes the decimal division
            // throw DivideByZeroException.
            return (double)(ScaleMaxRange * (decimal)tickValue / (decimal)_timeSpanInTicks);
        }

        private readonly DateTime _startDate;
        private readonly DateTime _endDate;
        private const long ScaleMaxRange = 100;
        private readonly long _timeSpanInTicks;



    }

    public class Scaler2
    {
        public Scaler2(DateTime startDate, DateTime endDate)
        {
            
        }

        public double Scale(DateTime valuesTime)
        {         
            return valuesTime.Ticks/10000d; 
        }

    }
}
