/*
 * Checks that Scaler maps a two-day UTC span linearly onto 0 to 100: the start gives 0, one day
 * later gives 50, and the end gives 100.
 */
using System;
using InterpolationExample;
using Xunit;

namespace InterpolationExample.Tests
{
    public class ScalerTests
    {
        [Fact]
        public void ScalesStartMidpointAndEndOntoZeroToHundred()
        {
            var start = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var scaler = new Scaler(start, start.AddDays(2));

            Assert.Equal(0, scaler.Scale(start));
            Assert.Equal(50, scaler.Scale(start.AddDays(1)));
            Assert.Equal(100, scaler.Scale(start.AddDays(2)));
        }
    }
}
