/*
 * Tests round trips between in-memory geometry and vector files on disk. Each test writes text
 * into a temporary folder and loads it through XYZPoints or NamedGeometryCollection. It then
 * checks coordinates, names, projection strings and derived values. The second test saves one
 * collection under four extensions and reloads each file, so its assertions show which geometry
 * kind and which names each format keeps.
 */
using System.IO;
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class VectorFileTests
    {
        [Fact]
        public void XyzPoints_LoadedAndSaved()
        {
            using (var dir = new TestFolder())
            {
                var file = dir.File("p.xyz", "PROJ4_STRING : +proj=longlat +datum=WGS84\n<begin_xyz>\n1.5 2 -3 well A\n4 5 6\n<end_xyz>\n");

                var points = XYZPoints.CreateFromFile(file);

                Assert.Equal(2, points.NumGeometries);
                // Minimum and Maximum are read from the Z values, so the two rows give -3 and 6.
                Assert.Equal(-3.0, points.Minimum);
                Assert.Equal(6.0, points.Maximum);
                Assert.Equal("+proj=longlat +datum=WGS84", points.ProjProjectionString);
                Assert.Equal(new CoordinateZ(1.5, 2, -3), points.GetPoint(0).Coordinate);

                // Text after the third number on a row, here "well A", becomes the point's
                // UserData.
                Assert.Equal("well A", ((Geometry)points.GetPoint(0)).UserData);
                points.SaveAs(dir.File("copy.xyz"));
                var copy = XYZPoints.CreateFromFile(dir.File("copy.xyz"));
                // Comparing whole coordinate arrays checks that saving keeps point order and Z.
                Assert.Equal(points.Coordinates, copy.Coordinates);
                Assert.Equal("well A", ((Geometry)copy.GetPoint(0)).UserData);
            }
        }

        [Fact]
        public void NamedGeometries_SavedAndLoadedInEachFormat()
        {
            var source = new NamedGeometryCollection { Proj4String = "+proj=utm +zone=29 +datum=WGS84" };
            source.AddNamedGeometry(new NamedGeometry("Well", new Point(1, 2, 3)));
            source.AddNamedGeometry(new NamedGeometry("River", new LineString(new Coordinate[] { new CoordinateZ(0, 0, 1), new CoordinateZ(5, 5, 2) })));
            source.AddNamedGeometry(new NamedGeometry("Lake", new Polygon(new LinearRing(new[]
                { new Coordinate(0, 0), new Coordinate(4, 0), new Coordinate(4, 4), new Coordinate(0, 0) }))));

            using (var dir = new TestFolder())
            {
                // The same collection goes to every format, and the extension alone decides what
                // is written.
                foreach (var ext in new[] { ".xyz", ".lin", ".xy", ".xml" })
                    source.SaveAs(dir.File("g" + ext));

                var points = NamedGeometryCollection.Load(dir.File("g.xyz"));
                Assert.Equal("Well", points.NamedGeometries.Single().Name);
                Assert.Equal(new CoordinateZ(1, 2, 3), points.NamedGeometries.Single().Geometry.Coordinate);
                Assert.Equal(source.Proj4String, points.Proj4String);

                var lines = NamedGeometryCollection.Load(dir.File("g.lin"));
                Assert.Equal("Line 1", lines.NamedGeometries.Single().Name);
                Assert.Equal(new[] { 1.0, 2.0 }, lines.NamedGeometries.Single().Geometry.Coordinates.Select(c => c.Z));

                var polygons = NamedGeometryCollection.Load(dir.File("g.xy"));
                // The ring is a right triangle with legs of 4, so its area is 4 * 4 / 2 = 8.
                Assert.Equal(8.0, polygons.NamedGeometries.Single().Geometry.Area);

                var xml = NamedGeometryCollection.Load(dir.File("g.xml"));
                Assert.Equal(new[] { "Well", "River", "Lake" }, xml.NamedGeometries.Select(g => g.Name));
                Assert.True(xml.NamedGeometries[2].Geometry.EqualsExact(source.NamedGeometries[2].Geometry));

                // A .txt file is not treated as geometry, so Load returns null instead of
                // throwing.
                Assert.Null(NamedGeometryCollection.Load(dir.File("g.txt", "x")));
                Assert.True(NamedGeometryCollection.IsGeometryFile(dir.File("g.xy")));
                Assert.False(NamedGeometryCollection.IsGeometryFile(dir.File("g.txt")));
                // Two rows are too few to close a polygon ring, and loading them throws
                // InvalidDataException.
                Assert.Throws<InvalidDataException>(() => NamedGeometryCollection.Load(dir.File("bad.xy", "<beginpolygon>\n0 0\n1 1\n<endpolygon>\n")));
            }
        }

        [Fact]
        public void NamedGeometries_PolygonXyzRowsKeepZ()
        {
            using (var dir = new TestFolder())
            {
                var polygons = NamedGeometryCollection.Load(dir.File("z.xy", "<beginpolygon>\n0 0 1\n4 0 2\n4 4 3\n<endpolygon>\n"));
                // The loaded ring repeats its first vertex to close itself, so its Z list ends
                // with 1 again.
                Assert.Equal(new[] { 1.0, 2.0, 3.0, 1.0 }, polygons.NamedGeometries.Single().Geometry.Coordinates.Select(c => c.Z));
            }
        }
    }
}
