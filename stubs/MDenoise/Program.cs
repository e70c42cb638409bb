// Plain stand-in for the external program MDenoise.exe (x y z point denoising) that
// GridDataHandler.DenoiseGridData runs as `MDenoise -i in.xyz -n N -t T -o out.xyz`.
// For each point a plane z = a + b x + c y is fitted by least squares to the other points within
// N point spacings in x and in y; points whose residual exceeds T are removed as outliers, worst
// first, until none is left, and then take the z of the plane fitted to their remaining neighbours.
// One `x y z` line is written per input line, same order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MDenoise
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string input = null, output = null;
            int n = 3;
            double t = 0.25;
            for (int a = 0; a + 1 < args.Length; a += 2)
            {
                switch (args[a])
                {
                    case "-i": input = args[a + 1]; break;
                    case "-o": output = args[a + 1]; break;
                    case "-n": n = int.Parse(args[a + 1], CultureInfo.InvariantCulture); break;
                    case "-t": t = double.Parse(args[a + 1].Replace(',', '.'), CultureInfo.InvariantCulture); break;
                }
            }
            if (input == null || output == null || !File.Exists(input))
            {
                Console.Error.WriteLine("usage: MDenoise -i in.xyz -n N -t T -o out.xyz");
                return 1;
            }

            var lines = File.ReadAllLines(input).Where(l => l.Trim().Length > 0).ToList();
            int count = lines.Count;
            var x = new double[count];
            var y = new double[count];
            var z = new double[count];
            for (int i = 0; i < count; i++)
            {
                var parts = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                x[i] = Parse(parts[0]);
                y[i] = Parse(parts[1]);
                z[i] = Parse(parts[2]);
            }

            double radius = n * Spacing(x, y);
            var byX = Enumerable.Range(0, count).OrderBy(i => x[i]).ToArray();
            var sortedX = byX.Select(i => x[i]).ToArray();

            // Outliers are taken out one at a time, the worst first (largest residual times the
            // number of neighbours that judged it), and no longer count in any later fit.
            var outlier = new bool[count];
            while (true)
            {
                int worst = -1;
                double worstScore = 0;
                for (int i = 0; i < count; i++)
                {
                    if (outlier[i])
                        continue;
                    var neighbours = Neighbours(i, x, y, byX, sortedX, radius, outlier);
                    if (neighbours.Count == 0)
                        continue;
                    double residual = Math.Abs(z[i] - Fit(neighbours, x, y, z, x[i], y[i]));
                    if (residual > t && residual * neighbours.Count > worstScore)
                    {
                        worst = i;
                        worstScore = residual * neighbours.Count;
                    }
                }
                if (worst < 0)
                    break;
                outlier[worst] = true;
            }
            var newZ = (double[])z.Clone();
            for (int i = 0; i < count; i++)
            {
                var neighbours = Neighbours(i, x, y, byX, sortedX, radius, outlier);
                if (outlier[i] && neighbours.Count > 0)
                    newZ[i] = Fit(neighbours, x, y, z, x[i], y[i]);
            }
            z = newZ;

            using (var sw = new StreamWriter(output))
            {
                for (int i = 0; i < count; i++)
                    sw.WriteLine(Format(x[i]) + " " + Format(y[i]) + " " + Format(Math.Round(z[i], 3)));
            }
            return 0;
        }

        private static double Parse(string s)
        {
            return double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        private static string Format(double v)
        {
            return v.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Smallest positive step between distinct x or y values (1 when there is none).</summary>
        private static double Spacing(double[] x, double[] y)
        {
            double spacing = double.MaxValue;
            foreach (var values in new[] { x, y })
            {
                var distinct = values.Distinct().OrderBy(v => v).ToArray();
                for (int i = 1; i < distinct.Length; i++)
                    spacing = Math.Min(spacing, distinct[i] - distinct[i - 1]);
            }
            return spacing == double.MaxValue ? 1 : spacing;
        }

        private static List<int> Neighbours(int i, double[] x, double[] y, int[] byX, double[] sortedX, double radius, bool[] outlier)
        {
            var neighbours = new List<int>();
            for (int s = LowerBound(sortedX, x[i] - radius); s < sortedX.Length && sortedX[s] <= x[i] + radius; s++)
            {
                int k = byX[s];
                if (k != i && !outlier[k] && Math.Abs(y[k] - y[i]) <= radius)
                    neighbours.Add(k);
            }
            return neighbours;
        }

        private static int LowerBound(double[] sorted, double value)
        {
            int lo = 0, hi = sorted.Length;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (sorted[mid] < value) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        /// <summary>Least-squares plane through the points, evaluated at (px, py); the mean where the plane is undetermined.</summary>
        private static double Fit(List<int> points, double[] x, double[] y, double[] z, double px, double py)
        {
            // Centred on (px, py), so the plane's value there is its constant term.
            double sxx = 0, sxy = 0, syy = 0, sx = 0, sy = 0, sz = 0, sxz = 0, syz = 0;
            int m = points.Count;
            foreach (int k in points)
            {
                double dx = x[k] - px, dy = y[k] - py;
                sx += dx; sy += dy; sz += z[k];
                sxx += dx * dx; sxy += dx * dy; syy += dy * dy;
                sxz += dx * z[k]; syz += dy * z[k];
            }
            // Normal equations [m sx sy; sx sxx sxy; sy sxy syy] [a b c] = [sz sxz syz], solved for a.
            double det = m * (sxx * syy - sxy * sxy) - sx * (sx * syy - sxy * sy) + sy * (sx * sxy - sxx * sy);
            if (Math.Abs(det) < 1e-9)
                return sz / m;
            double detA = sz * (sxx * syy - sxy * sxy) - sx * (sxz * syy - sxy * syz) + sy * (sxz * sxy - sxx * syz);
            return detA / det;
        }
    }
}
