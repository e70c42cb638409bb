/*
 * Tests of GeometryConverter file conversions, which report success or failure as a boolean. One
 * test writes a square polygon, converts it to named-geometry XML and back, and checks the area
 * survives. The other checks that input it cannot handle gives false rather than an exception.
 */
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class GeometryConverterTests
    {
        [Fact]
        public void PolygonsRoundTripThroughNamedGeometry()
        {
            using (var files = new TestFiles())
            {
                // A closed 10 × 10 ring (the first point is repeated) with area 100.
                var square = new Polygon(new LinearRing(new[] { new Coordinate(0, 0), new Coordinate(10, 0), new Coordinate(10, 10), new Coordinate(0, 10), new Coordinate(0, 0) }));
                var source = new NamedGeometryCollection();
                source.AddNamedGeometry(new NamedGeometry("square", square));
                source.SaveAs(files["area.xy"]);

                // Each step must succeed, and the second reads the XML the first wrote.
                Assert.True(GeometryConverter.ConvertPolyonToNamedGeometry(files["area.xy"], files["area.xml"]));
                Assert.True(GeometryConverter.ConvertNamedGeometryToPolygons(files["area.xml"], files["back.xy"]));

                var back = NamedGeometryCollection.Load(files["back.xy"]);
                // An area of 100, checked to 6 decimals, shows the shape survived both
                // conversions.
                Assert.Equal(100, back.Geometry.Area, 6);
            }
        }

        [Fact]
        public void UnknownFormatIsReportedAsFailure()
        {
            using (var files = new TestFiles())
            {
                System.IO.File.WriteAllText(files["points.txt"], "1 2 3");
                // This text input is reported as false, and the call does not throw.
                Assert.False(GeometryConverter.ConvertPointsToNamedGeometry(files["points.txt"], files["points.xml"]));
                // A missing input file is also reported as false.
                Assert.False(GeometryConverter.ConvertNamedGeometryToLines(files["missing.xml"], files["lines.lin"]));
            }
        }
    }
}
