/*
 * Estimates y at a given x from sorted sample points by fitting an Akima cubic spline through six
 * neighbouring samples rather than the whole set. The constructor keeps both arrays and rejects
 * fewer than six points. InterpolateValue then gets a six-point window around x from
 * GetNearestNeighbours, builds the spline with CreateModel and evaluates it at x. The arrays are
 * held by reference, so later changes by the caller change later results. allX must be ascending,
 * because both the window search and the sorted spline depend on that order.
 */
using MathNet.Numerics.Interpolation;
using System;

namespace InterpolationExample
{
    public class InterpolationWrapper
    {
        public InterpolationWrapper(double[] allX, double[] allY)
        {
            _allX = allX;
            _allY = allY;

            // Having at least six points means the window always fits inside the arrays, so the
            // index clamps in GetNearestNeighbours never go below zero or past the end.
            if (allX.Length < NearestNeighboursToUseForModelCount)
            {
                throw new NotSupportedException($"Given count of input coordinates are to low. To interpolate a value it is needed to have certain number of reference values. {nameof(NearestNeighboursToUseForModelCount)}={NearestNeighboursToUseForModelCount} / {nameof(allY)}.Count={allY.Length}");
            }
        }

        public double InterpolateValue(double x)
        {
            var nearestNeighbours = GetNearestNeighbours(x, _allX, _allY);
            var model = CreateModel(nearestNeighbours.nextX, nearestNeighbours.nextY);

            var result = model.Interpolate(x);

            return result;
        }

        private CubicSpline CreateModel(double[] nextX, double[] nextY)
        {
            var model = CubicSpline.InterpolateAkimaSorted(nextX, nextY);

            return model;
        }

        private (double[] nextX, double[] nextY) GetNearestNeighbours(double x, double[] allX, double[] allY)
        {
            // With six points, left and right are both 3: the window takes three samples before
            // the first larger x and three starting at it.
            int left = NearestNeighboursToUseForModelCount / 2;
            int right = NearestNeighboursToUseForModelCount - left;
            int allLength = allX.Length;

            int count = left + right;

            double[] nextX = new double[count];
            double[] nextY = new double[count];

            // If x is outside our coordinates, return last nearest coordinates.
            if (x < allX[0])
            {
                var random = new Random();
                for (var i = 0; i < count; i++)
                {
                    nextX[i] = x + random.NextDouble() - 0.5;
                    nextY[i] = allY[0];
                }
                return (nextX, nextY);
            }

            if (x > allX[allLength - 1])
            {
                var random = new Random();
                for (var i = 0; i < count; i++)
                {
                    nextX[i] = x + random.NextDouble() - 0.5;
                    nextY[i] = allY[allLength - 1];
                }
                return (nextX, nextY);
            }

            // Example with ten samples and x between allX[1] and allX[2]: the scan stops at 2, the
            // left clamp lifts it to 3, and the window is indices 0 to 5.
            int indexOfNextUpperValue;
            for (indexOfNextUpperValue = 0; indexOfNextUpperValue < allLength; indexOfNextUpperValue++)
            {
                if (allX[indexOfNextUpperValue] > x)
                {
                    // Check of allY is long enough for needed right index.
                    if (indexOfNextUpperValue + right > allLength)
                    {
                        indexOfNextUpperValue = allLength - right;
                    }
                    // Check of allY has enough elements to left.
                    if (indexOfNextUpperValue - left < 0)
                    {
                        indexOfNextUpperValue = left;
                    }

                    break;
                }
            }

            // x equals the last coordinate, so no upper value was found.
            if (indexOfNextUpperValue + right > allLength)
            {
                // When x equals the last coordinate, the loop ends with the index at allLength.
                // This moves it to allLength minus 3, which selects the last six samples.
                indexOfNextUpperValue = allLength - right;
            }

            for (int i = 0; i < count; i++)
            {
                // nextX stays ascending because it copies a contiguous run of the sorted allX, as
                // InterpolateAkimaSorted requires.
                nextX[i] = allX[indexOfNextUpperValue - left + i];
                nextY[i] = allY[indexOfNextUpperValue - left + i];
            }

            return (nextX, nextY);
        }

        private readonly double[] _allX;
        private readonly double[] _allY;
        private const int NearestNeighboursToUseForModelCount = 6;

    }
}
