// The program's own Triangulator (namespace CalviNor.Utils.Triangulator), written from its callers:
// a Delaunay TIN (NetTopologySuite's DelaunayTriangulationBuilder) over x, y points carrying z,
// with linear interpolation of z inside each triangle.
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Triangulate;

namespace CalviNor.Utils.Triangulator
{
    public class Triangulator
    {
        private readonly STRtree<Coordinate[]> index = new STRtree<Coordinate[]>();

        /// <summary>
        /// The triangles as polygons, each vertex carrying its z value.
        /// </summary>
        public IGeometryCollection Triangles { get; private set; }

        /// <summary>
        /// Builds the TIN of the points; of points sharing x and y the first z is kept. A NaN
        /// tolerance means none.
        /// </summary>
        public Triangulator(IList<Coordinate> xyz, double tolerance)
        {
            var zByXY = new Dictionary<Coordinate, double>();
            foreach (var c in xyz)
            {
                var key = new Coordinate(c.X, c.Y);
                if (!zByXY.ContainsKey(key))
                    zByXY.Add(key, c.Z);
            }

            var builder = new DelaunayTriangulationBuilder();
            if (!double.IsNaN(tolerance))
                builder.Tolerance = tolerance;
            builder.SetSites(new List<Coordinate>(zByXY.Keys));

            var triangles = builder.GetTriangles(GeometryFactory.Default);
            var polygons = new List<Geometry>();
            for (int t = 0; t < triangles.NumGeometries; t++)
            {
                var ring = triangles.GetGeometryN(t).Coordinates;
                var vertices = new Coordinate[ring.Length];
                for (int v = 0; v < ring.Length; v++)
                {
                    double z;
                    zByXY.TryGetValue(new Coordinate(ring[v].X, ring[v].Y), out z);
                    vertices[v] = new CoordinateZ(ring[v].X, ring[v].Y, z);
                }
                var polygon = GeometryFactory.Default.CreatePolygon(vertices);
                polygons.Add(polygon);
                index.Insert(polygon.EnvelopeInternal, vertices);
            }
            index.Build();
            Triangles = GeometryFactory.Default.CreateGeometryCollection(polygons.ToArray());
        }

        /// <summary>
        /// The z of the plane through the triangle holding the point (edges included), or NaN
        /// when the point lies outside the TIN.
        /// </summary>
        public double InterpolatePoint(Coordinate point)
        {
            const double eps = 1e-12;
            foreach (var v in index.Query(new Envelope(point)))
            {
                double det = (v[1].Y - v[2].Y) * (v[0].X - v[2].X) + (v[2].X - v[1].X) * (v[0].Y - v[2].Y);
                if (det == 0)
                    continue;
                double l1 = ((v[1].Y - v[2].Y) * (point.X - v[2].X) + (v[2].X - v[1].X) * (point.Y - v[2].Y)) / det;
                double l2 = ((v[2].Y - v[0].Y) * (point.X - v[2].X) + (v[0].X - v[2].X) * (point.Y - v[2].Y)) / det;
                double l3 = 1 - l1 - l2;
                if (l1 >= -eps && l2 >= -eps && l3 >= -eps)
                    return l1 * v[0].Z + l2 * v[1].Z + l3 * v[2].Z;
            }
            return double.NaN;
        }
    }
}
