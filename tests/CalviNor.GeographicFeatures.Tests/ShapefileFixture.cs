/*
 * Writes small point shapefiles for the geographic feature tests into new temporary folders, and
 * builds rectangular query geometries.
 */
using System;
using System.IO;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;

namespace CalviNor.GeographicFeatures.Tests
{
    /// <summary>Small point shapefiles with NAME and DESC columns, written in a temp folder.</summary>
    public static class Shapefiles
    {
        public static string NewFolder()
        {
            // The Guid in N format, 32 hex digits without hyphens, keeps each folder name unique.
            string dir = Path.Combine(Path.GetTempPath(), "geofeatures-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>One point per name, the i-th at (i*10, i*10).</summary>
        public static string Write(string dir, string name, params string[] names)
        {
            var features = new Feature[names.Length];
            // Feature i is a point at (i*10, i*10) with NAME set to the i-th name and DESC to that
            // name plus " desc". For example, names A1 and A2 give points at (0, 0) and (10, 10).
            for (int i = 0; i < names.Length; i++)
                features[i] = new Feature(new Point(i * 10, i * 10),
                    new AttributesTable { { "NAME", names[i] }, { "DESC", names[i] + " desc" } });
            string shp = Path.Combine(dir, name + ".shp");
            // The cached-provider test writes the same name twice and relies on the second call
            // replacing the first file's features.
            Shapefile.WriteAllFeatures(features, shp);
            return shp;
        }

        public static Geometry Box(double minX, double maxX, double minY, double maxY)
        {
            // Envelope takes minX, maxX, minY and maxY in that order; ToGeometry turns it into a
            // rectangular polygon.
            return new GeometryFactory().ToGeometry(new Envelope(minX, maxX, minY, maxY));
        }
    }
}
