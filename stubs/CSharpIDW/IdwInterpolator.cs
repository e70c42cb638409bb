// Stand-in for CSharpIDW.IdwInterpolator of the CSharpIDW library (not served by any registry here):
// inverse-distance weighting over the nearest known points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSharpIDW
{
    public class IdwInterpolator
    {
        private readonly int dimensions;
        private readonly double power;
        private readonly int numberOfNeighbours;
        private readonly List<Point> points = new List<Point>();

        public IdwInterpolator(int dimensions, double power = 2, int numberOfNeighbours = 6)
        {
            this.dimensions = dimensions;
            this.power = power;
            this.numberOfNeighbours = numberOfNeighbours;
        }

        public void AddPointRange(IEnumerable<Point> newPoints)
        {
            foreach (var point in newPoints)
            {
                if (point.Coordinates.Length != dimensions)
                    throw new ArgumentException("Point has " + point.Coordinates.Length + " coordinates, expected " + dimensions);
                points.Add(point);
            }
        }

        /// <summary>
        /// Weighted mean of the nearest points, each weighted by 1 / distance^power; a point at
        /// distance zero gives its own value. The result is a Point at the given coordinates.
        /// </summary>
        public Point Interpolate(params double[] coordinates)
        {
            if (points.Count == 0)
                return new Point(double.NaN, coordinates);

            var nearest = points.Select(p => new { Point = p, Distance = Distance(p.Coordinates, coordinates) })
                .OrderBy(x => x.Distance)
                .Take(Math.Max(1, numberOfNeighbours))
                .ToList();

            if (nearest[0].Distance == 0)
                return new Point(nearest[0].Point.Value, coordinates);

            double weightSum = 0, valueSum = 0;
            foreach (var n in nearest)
            {
                double weight = 1.0 / Math.Pow(n.Distance, power);
                weightSum += weight;
                valueSum += weight * n.Point.Value;
            }
            return new Point(valueSum / weightSum, coordinates);
        }

        private static double Distance(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += (a[i] - b[i]) * (a[i] - b[i]);
            return Math.Sqrt(sum);
        }
    }
}
