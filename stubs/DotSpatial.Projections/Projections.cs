// Stand-in for DotSpatial.Projections (and the SharpMap GeometryTransform/CoordinateTransformation bridge
// over it), which no registry here serves. Only the members the code calls. PROJ4 strings are parsed here
// into OGC WKT and handed on to ProjNET 2.0, which does the transformations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections
{
    /// <summary>A coordinate system given by a PROJ4 string.</summary>
    public class ProjectionInfo
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Ellipsoids known by +ellps: semi-major axis and inverse flattening.
        private static readonly Dictionary<string, double[]> Ellipsoids = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "WGS84", new[] { 6378137.0, 298.257223563 } },
            { "GRS80", new[] { 6378137.0, 298.257222101 } },
            { "intl", new[] { 6378388.0, 297.0 } },
            { "bessel", new[] { 6377397.155, 299.1528128 } },
            { "clrk66", new[] { 6378206.4, 294.9786982 } },
            { "clrk80", new[] { 6378249.145, 293.465 } },
            { "airy", new[] { 6377563.396, 299.3249646 } },
            { "WGS72", new[] { 6378135.0, 298.26 } },
        };

        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        public string Name { get; set; }

        public double? FalseEasting
        {
            get { return GetDouble("x_0"); }
            set { Set("x_0", value); }
        }

        public double? FalseNorthing
        {
            get { return GetDouble("y_0"); }
            set { Set("y_0", value); }
        }

        public bool IsLatLon
        {
            get
            {
                var proj = Get("proj");
                return proj == "longlat" || proj == "latlong" || proj == "lonlat" || proj == "latlon";
            }
        }

        public static ProjectionInfo FromProj4String(string proj4String)
        {
            var info = new ProjectionInfo();
            foreach (var token in proj4String.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var t = token.TrimStart('+');
                if (t.Length == 0) continue;
                int eq = t.IndexOf('=');
                if (eq < 0)
                    info.Set(t, (string)null);
                else
                    info.Set(t.Substring(0, eq), t.Substring(eq + 1));
            }
            if (info.Get("proj") == null)
                throw new ArgumentException("No +proj in the PROJ4 string: " + proj4String);
            return info;
        }

        public string ToProj4String()
        {
            return string.Join(" ", parameters.Select(p => p.Value == null ? "+" + p.Key : "+" + p.Key + "=" + p.Value)) + " ";
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name)) return Name;
            switch (Get("proj"))
            {
                case "tmerc": return "Transverse_Mercator";
                case "utm": return "Transverse_Mercator";
                case "merc": return "Mercator";
                case "lcc": return "Lambert_Conformal_Conic";
                default: return "GCS_" + (Get("datum") ?? Get("ellps") ?? "Unknown");
            }
        }

        internal string Get(string key)
        {
            foreach (var p in parameters)
                if (p.Key == key) return p.Value ?? string.Empty;
            return null;
        }

        private double? GetDouble(string key)
        {
            var s = Get(key);
            return string.IsNullOrEmpty(s) ? (double?)null : double.Parse(s, Inv);
        }

        private double D(string key, double fallback)
        {
            return GetDouble(key) ?? fallback;
        }

        private void Set(string key, double? value)
        {
            Set(key, value.HasValue ? value.Value.ToString("R", Inv) : null);
        }

        private void Set(string key, string value)
        {
            int i = parameters.FindIndex(p => p.Key == key);
            if (i >= 0)
                parameters[i] = new KeyValuePair<string, string>(key, value);
            else
                parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        private string F(double d)
        {
            return d.ToString("R", Inv);
        }

        private string GeographicWkt()
        {
            double a, invf;
            var datum = Get("datum");
            var ellps = Get("ellps") ?? (datum != null && datum.Equals("WGS84", StringComparison.OrdinalIgnoreCase) ? "WGS84" : null);
            double[] known;
            if (GetDouble("a").HasValue)
            {
                a = D("a", 0);
                if (GetDouble("rf").HasValue) invf = D("rf", 0);
                else if (GetDouble("b").HasValue)
                {
                    double b = D("b", a);
                    invf = Math.Abs(a - b) < 1e-9 ? 0.0 : a / (a - b);
                }
                else invf = 0.0;
            }
            else if (ellps != null && Ellipsoids.TryGetValue(ellps, out known))
            {
                a = known[0];
                invf = known[1];
            }
            else
            {
                // Any +ellps other than these eight falls back to the WGS84 axes in this stub,
                // whereas DotSpatial knows a much longer list of ellipsoids.
                a = Ellipsoids["WGS84"][0];
                invf = Ellipsoids["WGS84"][1];
            }

            string towgs84 = Get("towgs84");
            string toWgsWkt = string.Empty;
            if (!string.IsNullOrEmpty(towgs84))
            {
                var v = towgs84.Split(',').Select(s => double.Parse(s, Inv)).ToList();
                while (v.Count < 7) v.Add(0.0);
                toWgsWkt = ",TOWGS84[" + string.Join(",", v.Select(F)) + "]";
            }
            else if (datum == null || datum.Equals("WGS84", StringComparison.OrdinalIgnoreCase))
            {
                toWgsWkt = ",TOWGS84[0,0,0,0,0,0,0]";
            }

            string datumName = datum ?? ellps ?? "unknown";
            return "GEOGCS[\"" + datumName + "\",DATUM[\"" + datumName + "\",SPHEROID[\"" + (ellps ?? "unnamed") + "\"," + F(a) + "," + F(invf) + "]" + toWgsWkt +
                   "],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
        }

        /// <summary>The ProjNET coordinate system for this PROJ4 definition.</summary>
        public CoordinateSystem ToCoordinateSystem()
        {
            var geographic = GeographicWkt();
            if (IsLatLon)
                return (CoordinateSystem)new CoordinateSystemFactory().CreateFromWkt(geographic);

            string proj = Get("proj");
            string projection;
            double lat0 = D("lat_0", 0), lon0 = D("lon_0", 0), k = GetDouble("k") ?? D("k_0", 1.0), x0 = D("x_0", 0), y0 = D("y_0", 0);
            var extra = new List<string>();
            switch (proj)
            {
                case "utm":
                    int zone = int.Parse(Get("zone"), Inv);
                    projection = "Transverse_Mercator";
                    lat0 = 0;
                    lon0 = zone * 6 - 183;
                    k = 0.9996;
                    x0 = 500000;
                    y0 = Get("south") != null ? 10000000 : 0;
                    break;
                case "tmerc":
                    projection = "Transverse_Mercator";
                    break;
                case "merc":
                    // +lat_ts is never read here, so the scale of a Mercator projection comes only
                    // from +k. PROJ-style Mercator in DotSpatial takes its true-scale latitude
                    // from lat_ts.
                    projection = "Mercator_1SP";
                    break;
                case "lcc":
                    projection = "Lambert_Conformal_Conic_2SP";
                    extra.Add("PARAMETER[\"standard_parallel_1\"," + F(D("lat_1", lat0)) + "]");
                    extra.Add("PARAMETER[\"standard_parallel_2\"," + F(D("lat_2", D("lat_1", lat0))) + "]");
                    break;
                default:
                    // Only utm, tmerc, merc and lcc, plus the lat/long forms, are handled in this
                    // stub, and any other +proj throws NotSupportedException. DotSpatial itself
                    // implements many more projections.
                    throw new NotSupportedException("PROJ4 projection not supported: " + proj);
            }
            // Only km and ft are recognized, and every other +units value is treated as metres
            // here, whereas DotSpatial knows many more linear units.
            double unit = Get("units") == "km" ? 1000.0 : (Get("units") == "ft" ? 0.3048 : 1.0);
            string wkt = "PROJCS[\"" + ToString() + "\"," + geographic + ",PROJECTION[\"" + projection + "\"]," +
                         "PARAMETER[\"latitude_of_origin\"," + F(lat0) + "],PARAMETER[\"central_meridian\"," + F(lon0) + "]," +
                         "PARAMETER[\"scale_factor\"," + F(k) + "],PARAMETER[\"false_easting\"," + F(x0) + "]," +
                         "PARAMETER[\"false_northing\"," + F(y0) + "]" + (extra.Count > 0 ? "," + string.Join(",", extra) : string.Empty) +
                         ",UNIT[\"metre\"," + F(unit) + "]]";
            return (CoordinateSystem)new CoordinateSystemFactory().CreateFromWkt(wkt);
        }
    }

    /// <summary>Systems reached by name, as DotSpatial's KnownCoordinateSystems.</summary>
    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static ProjectionInfo WGS1984
                {
                    get
                    {
                        var p = ProjectionInfo.FromProj4String("+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs");
                        p.Name = "GCS_WGS_1984";
                        return p;
                    }
                }
            }
        }

        public static class Projected
        {
            public static class UtmWgs1984
            {
                /// <summary>"WGS1984UTMZone{n}N" or "...S"; null for any other name.</summary>
                public static ProjectionInfo GetProjection(string name)
                {
                    var m = System.Text.RegularExpressions.Regex.Match(name ?? string.Empty, @"^WGS1984UTMZone(\d{1,2})([NS])$");
                    if (!m.Success) return null;
                    int zone = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    if (zone < 1 || zone > 60) return null;
                    var p = ProjectionInfo.FromProj4String("+proj=utm +zone=" + zone + (m.Groups[2].Value == "S" ? " +south" : string.Empty) +
                                                           " +ellps=WGS84 +datum=WGS84 +units=m +no_defs");
                    p.Name = "WGS_1984_UTM_Zone_" + zone + m.Groups[2].Value;
                    return p;
                }
            }

            public static class World
            {
                public static ProjectionInfo WebMercator
                {
                    get
                    {
                        var p = ProjectionInfo.FromProj4String("+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +nadgrids=@null +wktext +no_defs");
                        p.Name = "WGS_1984_Web_Mercator";
                        return p;
                    }
                }
            }
        }
    }

    /// <summary>A transformation between two coordinate systems.</summary>
    public interface ICoordinateTransformation
    {
        ProjectionInfo Source { get; set; }
        ProjectionInfo Target { get; set; }
    }

    public class CoordinateTransformation : ICoordinateTransformation
    {
        public ProjectionInfo Source { get; set; }
        public ProjectionInfo Target { get; set; }
        public GeometryFactory SourceFactory { get; set; }
        public GeometryFactory TargetFactory { get; set; }
    }

    /// <summary>Transforms coordinates and geometries between two coordinate systems.</summary>
    public static class GeometryTransform
    {
        private static readonly Dictionary<string, MathTransform> Cache = new Dictionary<string, MathTransform>();

        private static MathTransform GetTransform(ProjectionInfo source, ProjectionInfo target)
        {
            string key = source.ToProj4String() + "|" + target.ToProj4String();
            lock (Cache)
            {
                MathTransform mt;
                if (!Cache.TryGetValue(key, out mt))
                {
                    mt = new CoordinateTransformationFactory()
                        .CreateFromCoordinateSystems(source.ToCoordinateSystem(), target.ToCoordinateSystem()).MathTransform;
                    Cache[key] = mt;
                }
                return mt;
            }
        }

        public static Coordinate TransformCoordinate(Coordinate coordinate, ProjectionInfo source, ProjectionInfo target)
        {
            var mt = GetTransform(source, target);
            // The double[] overload: the (x, y) tuple one fails under the .NET Framework test host,
            // whose own System.ValueTuple differs from mscorlib's.
            var xy = mt.Transform(new[] { coordinate.X, coordinate.Y });
            var result = coordinate.Copy();
            result.X = xy[0];
            result.Y = xy[1];
            return result;
        }

        public static Envelope TransformBox(Envelope box, ProjectionInfo source, ProjectionInfo target)
        {
            // Corners and edge midpoints, so curved edges are covered.
            var result = new Envelope();
            for (int i = 0; i <= 2; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    if (i == 1 && j == 1) continue;
                    var c = new Coordinate(box.MinX + box.Width * i / 2.0, box.MinY + box.Height * j / 2.0);
                    result.ExpandToInclude(TransformCoordinate(c, source, target));
                }
            }
            return result;
        }

        public static Point TransformPoint(Point point, ProjectionInfo source, ProjectionInfo target, GeometryFactory factory)
        {
            return (factory ?? GeometryFactory.Default).CreatePoint(TransformCoordinate(point.Coordinate, source, target));
        }

        public static Geometry TransformGeometry(Geometry geometry, ProjectionInfo source, ProjectionInfo target, GeometryFactory factory)
        {
            if (geometry == null) return null;
            var result = (factory ?? GeometryFactory.Default).CreateGeometry(geometry);
            var mt = GetTransform(source, target);
            result.Apply(new TransformFilter(mt));
            result.GeometryChanged();
            return result;
        }

        private class TransformFilter : ICoordinateSequenceFilter
        {
            private readonly MathTransform mt;

            public TransformFilter(MathTransform mt)
            {
                this.mt = mt;
            }

            public void Filter(CoordinateSequence seq, int i)
            {
                var xy = mt.Transform(new[] { seq.GetX(i), seq.GetY(i) });
                seq.SetX(i, xy[0]);
                seq.SetY(i, xy[1]);
            }

            public bool Done { get { return false; } }

            public bool GeometryChanged { get { return true; } }
        }
    }
}
