using System;
using System.Linq;
using InterpolationExample;
using Xunit;

namespace InterpolationExample.Tests
{
    public class InterpolationWrapperTests
    {
        // x = 0..9; y = 2x, so any window of six samples fits the same straight line.
        private static readonly double[] X = Enumerable.Range(0, 10).Select(i => (double)i).ToArray();
        private static readonly double[] Y = X.Select(x => 2 * x).ToArray();

        [Fact]
        public void InterpolatesInsideTheSeriesFromTheNearestSamples()
        {
            // Samples far from 4.5 are spoiled: only the window 2..7 may shape the value.
            var y = (double[])Y.Clone();
            y[0] = y[9] = 1000;

            Assert.Equal(9, new InterpolationWrapper(X, y).InterpolateValue(4.5), 9);
        }

        [Theory]
        [InlineData(0.5, 1)]   // window pushed up to 0..5
        [InlineData(8.5, 17)]  // window pushed down to 4..9
        [InlineData(9, 18)]    // x on the last sample: no sample above it
        public void PushesTheWindowInwardAtEachEnd(double x, double expected)
        {
            Assert.Equal(expected, new InterpolationWrapper(X, Y).InterpolateValue(x), 9);
        }

        [Theory]
        [InlineData(-3, 0)]
        [InlineData(12, 18)]
        public void OutsideTheSeriesStaysFlatAtTheEdgeValue(double x, double expected)
        {
            Assert.Equal(expected, new InterpolationWrapper(X, Y).InterpolateValue(x), 9);
        }

        [Fact]
        public void FewerThanSixSamplesAreRejected()
        {
            Assert.Throws<NotSupportedException>(() => new InterpolationWrapper(X.Take(5).ToArray(), Y.Take(5).ToArray()));
        }
    }
}
