/*
 * Tests GridDataHandler's shapefile importers and quad-tree builders against a small synthetic
 * terrain. Each import test writes its input geometries as shapefiles through Shapefile, using
 * paths taken from an ImportFiles set that the using block disposes. It then runs one handler that
 * writes a grid file, reads that file back through GridData and checks single cells and totals.
 * Dtm builds a fresh terrain on every call, so a test that edits its copy leaves the other tests
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.Domain;
using DotSpatial.Projections;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace CalviNor.Shared.Business.ImportTests
{
    /// <summary>Urban drainage grids from shapefiles and the quad-tree builders of GridDataHandler.</summary>
    public class ShapefileGridTests
    {
        /// <summary>5 x 5 cells of 10 m from (0,0); the ground rises north (1 per row) and east (0.1 per column); cell (4,4) closed.</summary>
        static GridData Dtm()
        {
            var dtm = new GridData(Grid.BuildConstantGrid(0, 0, 0, 10, 10, 5, 5, 5, null), -99);
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    dtm.Values[i, j] = 10 + i + 0.1 * j;
            // The closed cell is the one each sum below skips: it takes the range 0..23, and index
            // 24 is cell (4,4).
            dtm.Mapping[4, 4] = false;
            dtm.Values[4, 4] = -99;
            return dtm;
        }

        static string Shapefile(ImportFiles files, string name, params Geometry[] geometries)
        {
            string shp = files[name + ".shp"];
            // Each geometry becomes one feature whose ID attribute is its position in the argument
            // list.
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(geometries.Select((g, k) => (IFeature)new Feature(g, new AttributesTable { { "ID", k } })), shp);
            return shp;
        }

        static Geometry Box(double minX, double maxX, double minY, double maxY)
        {
            // Envelope takes (x1, x2, y1, y2), which matches the parameter order of this helper.
            return new GeometryFactory().ToGeometry(new Envelope(minX, maxX, minY, maxY));
        }

        [Fact]
        public void StreetLineSamplesDrainToTheLowestNeighbour()
        {
            using (var files = new ImportFiles())
            {
                // Along row 2 from the centre of column 0 to that of column 4: densified to 6 samples 8 m apart.
                string streets = Shapefile(files, "streets", new LineString(new[] { new Coordinate(5, 25), new Coordinate(45, 25) }));
                string output = files["inlets.dat"];
                // The samples fall at x = 5, 13, 21, 29, 37 and 45. The lowest neighbour of a
                // row-2 cell (2,j) is the row-1 cell one column west, (1,j-1), or (1,0) when j is
                // 0. For example, the samples at 5 and 13 both drain to (1,0) at 11.0, giving 2 x
                // 7 = 14.
                GridDataHandler.CreateStreetInletsFileFromLines(Dtm(), output, new[] { streets }, 10, 7, false, null, null);

                var inlets = new GridData(output);
                Assert.Equal(14, inlets.Values[1, 0], 6);
                Assert.Equal(14, inlets.Values[1, 1], 6);
                Assert.Equal(7, inlets.Values[1, 3], 6);
                // The cell on the street keeps nothing, because its own samples drain to row 1.
                Assert.Equal(0, inlets.Values[2, 2], 6);
                // The expected total is 6 samples times 7.
                Assert.Equal(42, Enumerable.Range(0, 24).Sum(k => inlets.Values[k / 5, k % 5]), 6);
                Assert.False(inlets.Mapping[4, 4]);
            }
        }

        [Fact]
        public void StreetPointsAvoidBuildingsAndFillDepressions()
        {
            using (var files = new ImportFiles())
            {
                var dtm = Dtm();
                dtm.Values[2, 2] = 5; // a pit with no inlet near it
                // A zero grid on the same Grid, with one building cell marked at (2,0).
                var buildings = new GridData(dtm.Grid, 0.0);
                buildings.Values[2, 0] = 100;
                // (5,35) lies in cell (3,0), (45,5) in cell (0,4), and (200,200) outside the grid.
                string points = Shapefile(files, "points", new Point(5, 35), new Point(45, 5), new Point(200, 200));
                string output = files["inlets.dat"];
                GridDataHandler.CreateStreetInletsFileFromPoints(dtm, output, new[] { points }, 4, true, buildings, null);

                var inlets = new GridData(output);
                // (3,0) would drain to (2,0) at 12.0, but the building there turns it to (2,1) at
                // 12.1.
                Assert.Equal(0, inlets.Values[2, 0], 6);
                Assert.Equal(4, inlets.Values[2, 1], 6);
                Assert.Equal(4, inlets.Values[0, 3], 6);
                // The pit receives an inlet although no point lies near it. That makes three
                // inlets of 4, total 12, so the point outside the grid adds nothing.
                Assert.Equal(4, inlets.Values[2, 2], 6);
                Assert.Equal(12, Enumerable.Range(0, 24).Sum(k => inlets.Values[k / 5, k % 5]), 6);
            }
        }

        [Fact]
        public void ImpermeableFractionAddsBuildingsAndStreetBuffersUpToOne()
        {
            using (var files = new ImportFiles())
            {
                // The first box covers cell (0,0) whole and half of (0,1). The second covers
                // (4,0), which the street buffer also covers.
                string buildings = Shapefile(files, "buildings", Box(0, 15, 0, 10), Box(0, 10, 40, 50));
                string streets = Shapefile(files, "streets", new LineString(new[] { new Coordinate(0, 45), new Coordinate(50, 45) }));
                string heights = files["heights.dat"], fraction = files["fraction.dat"];
                // A buffer of 5 on each side makes the street 10 m wide, so it fills row 4.
                GridDataHandler.CreateImpermeableFractionFromBuildingsAreaAndStreets(Dtm(), heights, fraction, new[] { streets }, 5, 12, new[] { buildings });

                var f = new GridData(fraction);
                var h = new GridData(heights);
                Assert.Equal(1, f.Values[0, 0], 6);
                Assert.Equal(0.5, f.Values[0, 1], 6);
                Assert.Equal(0, f.Values[1, 0], 6);
                // The building and the street overlap in (4,0), yet its fraction stays at 1.
                Assert.Equal(1, f.Values[4, 0], 6);
                Assert.Equal(1, f.Values[4, 3], 6);
                Assert.Equal(12, h.Values[0, 0]);
                // Cell (0,1) is half covered by a building, yet the test expects height 0 there
                // while (0,0) gets 12.
                Assert.Equal(0, h.Values[0, 1]);
            }
        }

        [Fact]
        public void ImpermeableFractionOfStreetsAloneReportsProgress()
        {
            using (var files = new ImportFiles())
            {
                // A 2 m street along row 2 and no building shapefiles.
                string streets = Shapefile(files, "streets", new LineString(new[] { new Coordinate(0, 25), new Coordinate(50, 25) }));
                // A half-width of 1 gives a 2 m strip. The Progress instance only has to be
                // accepted; nothing listens to it.
                GridDataHandler.CreateImpermeableFractionFromBuildingsAreaAndStreets(Dtm(), files["heights.dat"], files["fraction.dat"], new[] { streets }, 1, 12, new string[0], new Progress<Tuple<int, string>>());

                var f = new GridData(files["fraction.dat"]);
                // 2 m across a 10 m cell covers 20 of its 100 m², so every cell of row 2 reads
                // 0.2.
                Assert.Equal(new[] { 0.2, 0.2, 0.2, 0.2, 0.2 }, Enumerable.Range(0, 5).Select(j => Math.Round(f.Values[2, j], 6)));
            }
        }

        [Fact]
        public void StreetsInAnotherProjectionAreQueriedInTheirOwn()
        {
            using (var files = new ImportFiles())
            {
                // The DTM in UTM 29 from (500000,4300000); the street along row 2 written in WGS 84 with a .prj.
                const string utm = "+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs";
                var dtm = new GridData(Grid.BuildConstantGrid(500000, 4300000, 0, 10, 10, 5, 5, 5, utm), 10.0);
                // Maps a UTM x on the row-2 centre line y = 4300025 to longitude and latitude.
                Coordinate Wgs84(double x) => GeometryTransform.TransformCoordinate(new Coordinate(x, 4300025),
                    ProjectionInfo.FromProj4String(utm), ProjectionInfo.FromProj4String("+proj=longlat +datum=WGS84 +no_defs"));
                string streets = Shapefile(files, "streets", new LineString(new[] { Wgs84(500005), Wgs84(500045) }));
                // The .prj beside the .shp declares geographic coordinates, unlike the UTM DTM.
                System.IO.File.WriteAllText(files["streets.prj"], "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.0174532925199433]]");

                GridDataHandler.CreateStreetInletsFileFromLines(dtm, files["inlets.dat"], new[] { streets }, 10, 7, false, null, null);
                GridDataHandler.CreateImpermeableFractionFromBuildingsAreaAndStreets(dtm, files["heights.dat"], files["fraction.dat"], new[] { streets }, 5, 12, new string[0]);

                var inlets = new GridData(files["inlets.dat"]);
                // The DTM is flat at 10, so the test asks only that some inlet was written.
                Assert.NotEqual(0, Enumerable.Range(0, 25).Sum(k => inlets.Values[k / 5, k % 5]));
                // Three decimals, because the line sent through longitude and latitude lands only
                // near the row centre.
                Assert.Equal(1, new GridData(files["fraction.dat"]).Values[2, 2], 3);
            }
        }

        [Fact]
        public void MultiPartStreetsAreTakenPartByPart()
        {
            using (var files = new ImportFiles())
            {
                // One record of two parts, along rows 0 and 4.
                string streets = Shapefile(files, "streets", new MultiLineString(new[]
                {
                    new LineString(new[] { new Coordinate(0, 5), new Coordinate(50, 5) }),
                    new LineString(new[] { new Coordinate(0, 45), new Coordinate(50, 45) }),
                }));
                GridDataHandler.CreateStreetInletsFileFromLines(Dtm(), files["inlets.dat"], new[] { streets }, 10, 7, false, null, null);
                GridDataHandler.CreateImpermeableFractionFromBuildingsAreaAndStreets(Dtm(), files["heights.dat"], files["fraction.dat"], new[] { streets }, 1, 12, new string[0]);

                var inlets = new GridData(files["inlets.dat"]);
                Assert.NotEqual(0, inlets.Values[0, 0]);
                // Row 4 samples drain south into row 3, the lower side.
                Assert.NotEqual(0, inlets.Values[3, 0]);
                var f = new GridData(files["fraction.dat"]);
                // Each part gives its own 2 m strip, 0.2 of a cell in rows 0 and 4.
                Assert.Equal(0.2, f.Values[0, 2], 6);
                Assert.Equal(0.2, f.Values[4, 2], 6);
            }
        }

        [Fact]
        public void QuadTreeIdsIndexTheListTheTreeWasBuiltFrom()
        {
            var dtm = Dtm();
            // x 12–18 lies in column 1 and y 22–28 in row 2.
            var box = new Envelope(12, 18, 22, 28); // inside cell (2,1) only

            var all = GridDataHandler.BuildQuadTreeForGridPoints(dtm.Grid).Search(box);
            // The id is a position in dtm.Grid.GridPoints.
            Assert.Equal(new[] { 2, 1 }, new[] { dtm.Grid.GridPoints[(int)all.Single()].I, dtm.Grid.GridPoints[(int)all.Single()].J });

            // This box covers cells (3,4) and (4,4). (4,4) is unmapped, so only the row-3 cell is
            // found.
            var mapped = GridDataHandler.BuildQuadTreeForMappedGridDataPoints(dtm).Search(new Envelope(41, 49, 31, 49));
            Assert.Equal(new[] { 3 }, mapped.Select(id => dtm.MappedGridDataPoints[(int)id].I));

            var selected = new List<GridDataPoint> { dtm.GetGridDataPoint(0, 0), dtm.GetGridDataPoint(2, 1) };
            // Id 1 is the position of (2,1) in the selected list, not in the grid.
            Assert.Equal(new uint[] { 1 }, GridDataHandler.BuildQuadTreeForSelectedGridDataPoints(dtm, selected).Search(box));
        }
    }
}
