/*
 * Checks the river routines of GridDataHandler on small synthetic inputs. The routines covered
 * burn river lines into a terrain grid (RiverBurnIn_v2, _v3 and _v4), interpolate surveyed cross
 * sections along a center line, build a drainage network with modified terrain, and write 1D-2D
 * mapping files. Each test opens a TestFiles temp folder, which its using block deletes, and
 * builds grids in memory with TestFiles.MakeGrid and MakeGridData. It then passes paths inside
 * that folder to the handler, reads the written files back and checks chosen cells. Values[i, j]
 * is row i and column j, so with 10 m cells from (0,0) the point (x, y) falls in Values[(int)y /
 * 10, (int)x / 10].
 */
using System;
using System.IO;
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class RiverTests
    {
        /// <summary>
        /// A Progress with no handler: RiverBurnIn_v4 needs an IProgress, and reports sent here
        /// reach no callback.
        /// </summary>
        private static readonly IProgress<Tuple<int, string>> NoProgress = new Progress<Tuple<int, string>>();

        // Two V-shaped sections across a river running east along y = 55: bed 5 at x = 25, bed 3 at x = 75.
        private static string WriteSections(TestFiles files)
        {
            // Later calls that read files["sections.dat"] in the same test pick up this file, so
            // the name must stay the same.
            string path = files["sections.dat"];
            // Each section is a run of x y z lines between the begin and end tags. Both run north
            // to south across y = 55, with the middle point on the line as the bed and the outer
            // points 20 m away as banks.
            File.WriteAllLines(path, new[]
            {
                "<BeginCrossSection>", "NAME   : up", "<<BeginSectionValues>>",
                "25 35 10", "25 55 5", "25 75 10",
                "<<EndSectionValues>>", "<EndCrossSection>",
                "<BeginCrossSection>", "NAME   : down", "<<BeginSectionValues>>",
                "75 35 8", "75 55 3", "75 75 8",
                "<<EndSectionValues>>", "<EndCrossSection>",
            });
            // Returned so a caller can pass the path straight on or append more sections to it.
            return path;
        }

        /// <summary>
        /// The line is 100 m long and crosses the up section 25 m from its start and the down
        /// section 75 m from its start.
        /// </summary>
        private static LineString CenterLine() => new LineString(new[] { new Coordinate(0, 55), new Coordinate(100, 55) });

        [Fact]
        public void BurnInLowersTheRiverCellsLinearly()
        {
            using (var files = new TestFiles())
            {
                // A 5 by 5 grid whose values fall by 1 per column eastwards, 100 in column 0 down
                // to 96 in column 4, the same in every row.
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => 100 - j);
                // The river runs along row 2 through the centres of columns 0 to 4.
                var river = new GeometryCollection(new Geometry[] { new LineString(new[] { new Coordinate(5, 25), new Coordinate(45, 25) }) });

                // Returns an error text and writes burnt.dat; the Triangulation method, -99 and
                // the trailing arguments are passed the same way in every v4 call here.
                string error = GridDataHandler.RiverBurnIn_v4(river, null, dtm, files["burnt.dat"], 10, 0, 2,
                    GridDataFactory.GridInterpolationMethods.Triangulation, 0, -99, null, false, 0, NoProgress);

                // An empty string means the burn-in succeeded.
                Assert.Equal("", error);
                var burnt = new GridData(files["burnt.dat"]);
                // The row held 100, 99, 98, 97, 96, and each river cell ends 2 lower. The profile
                // therefore runs from 98 at the start to 94 at the end, falling 1 per 10 m cell.
                // Rounding to 6 places absorbs floating-point error.
                Assert.Equal(new[] { 98.0, 97, 96, 95, 94 }, Enumerable.Range(0, 5).Select(j => Math.Round(burnt.Values[2, j], 6)));
                // Cell (1,1) is off the river and keeps 100 - 1 = 99.
                Assert.Equal(99, burnt.Values[1, 1]);
            }
        }

        [Fact]
        public void BurnInMaxEdgeMethodTakesTheHighestEdgeCell()
        {
            using (var files = new TestFiles())
            {
                // Within 11 m of the start lie 100, 102, 102 and 99; of the end 96, 96, 96 and 97.
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => j == 0 && i != 2 ? 102 : 100 - j);
                var river = new GeometryCollection(new Geometry[] { new LineString(new[] { new Coordinate(5, 25), new Coordinate(45, 25) }) });

                // Against the first test, the 10 becomes 11 and the 0 becomes 1. The start then
                // takes 102, the highest of the four cells within reach, and the end takes 97.
                string error = GridDataHandler.RiverBurnIn_v4(river, null, dtm, files["burnt.dat"], 11, 1, 2,
                    GridDataFactory.GridInterpolationMethods.Triangulation, 0, -99, null, false, 0, NoProgress);

                Assert.Equal("", error);
                var burnt = new GridData(files["burnt.dat"]);
                // Both ends sit 2 below the highest cell near them: 102 - 2 = 100 at the start and
                // 97 - 2 = 95 at the end, where the first test's method gives 98 and 94.
                Assert.Equal(new[] { 100.0, 95 }, new[] { Math.Round(burnt.Values[2, 0], 6), Math.Round(burnt.Values[2, 4], 6) });
            }
        }

        // A diagonal river, an L bent either way and a hook back into a cell the diagonal step touched at a corner.
        [Theory]
        [InlineData(5, 5, 25, 25, 45, 45)]
        [InlineData(5, 25, 25, 25, 25, 45)]
        [InlineData(25, 45, 25, 25, 5, 25)]
        [InlineData(5, 5, 15, 15, 12, 8)]
        public void BurnInFollowsDiagonalAndBentRivers(double x0, double y0, double x1, double y1, double x2, double y2)
        {
            using (var files = new TestFiles())
            {
                // On flat terrain any cell the river burns shows up as 98, and any missed cell
                // stays 100.
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => 100);
                // Three vertices each. In the last case the step from (5,5) to (15,15) passes the
                // corner (10,10) shared by cells (0,1) and (1,0), then turns back to (12,8) inside
                // cell (0,1).
                var river = new GeometryCollection(new Geometry[] { new LineString(new[] { new Coordinate(x0, y0), new Coordinate(x1, y1), new Coordinate(x2, y2) }) });

                string error = GridDataHandler.RiverBurnIn_v4(river, null, dtm, files["burnt.dat"], 5, 0, 2,
                    GridDataFactory.GridInterpolationMethods.Triangulation, 0, -99, null, false, 0, NoProgress);

                Assert.Equal("", error);
                var burnt = new GridData(files["burnt.dat"]);
                // The cell of the middle vertex, e.g. (1,1) for (15,15) or (2,2) for (25,25).
                Assert.Equal(98, burnt.Values[(int)y1 / 10, (int)x1 / 10], 6);
                // The cell of the end vertex. In the hook case this is (0,1), which has to be
                // burnt even though the diagonal step only touched it at a corner.
                Assert.Equal(98, burnt.Values[(int)y2 / 10, (int)x2 / 10], 6);
            }
        }

        [Fact]
        public void BurnInMeasuresAMetricGridInThePlane()
        {
            using (var files = new TestFiles())
            {
                // 10 m cells from (0,80): the river runs east along row 0, then north up column 4 to the low cell (4,4).
                var dtm = TestFiles.MakeGridData(Grid.BuildConstantGrid(0, 80, 0, 10, 10, 5, 5, 5, null), (i, j) => i == 4 && j == 4 ? 84 : 100);
                // For an origin at y = 80, y = 85 is the centre of row 0. The bend (45,85) is cell
                // (0,4) and the end (45,125) is cell (4,4).
                var river = new GeometryCollection(new Geometry[] { new LineString(new[] { new Coordinate(5, 85), new Coordinate(45, 85), new Coordinate(45, 125) }) });

                // With 0 in place of the 2 used above, the ends are not lowered: the start keeps
                // 100 and the end keeps 84.
                string error = GridDataHandler.RiverBurnIn_v4(river, null, dtm, files["burnt.dat"], 5, 0, 0,
                    GridDataFactory.GridInterpolationMethods.Triangulation, 0, -99, null, false, 0, NoProgress);

                Assert.Equal("", error);
                var burnt = new GridData(files["burnt.dat"]);
                var path = new[] { (0, 0), (0, 1), (0, 2), (0, 3), (0, 4), (1, 4), (2, 4), (3, 4), (4, 4) };
                // Nine cells 10 m apart span 80 m from 100 to 84, so the profile drops 16 / 8 = 2
                // per cell round the bend, as distances in metres on the plane give.
                Assert.Equal(new[] { 100.0, 98, 96, 94, 92, 90, 88, 86, 84 }, path.Select(c => Math.Round(burnt.Values[c.Item1, c.Item2], 6)));
            }
        }

        // Rivers of 5 vertices end in the last column; of 9, four cells east of the grid.
        [Theory]
        [InlineData(5)]
        [InlineData(9)]
        public void BurnInV2StartsEachRiverAfresh(int vertices)
        {
            using (var files = new TestFiles())
            {
                // Cells of 0.0001 degree (about 11 m): a low row 1 and a high row 3 with cell (3,2) undefined.
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5, 0.0001), (i, j) => i == 1 ? 10 : i == 3 && j == 2 ? -55 : 100);
                // RiverBurnIn_v2 reads its inputs from files, so the DTM and the rivers are saved
                // first.
                dtm.SaveAs(files["dtm.dat"]);
                // Vertices sit at the centres of row i, (j + 0.5) * 0.0001 apart. With 9 of them j
                // reaches 8, four cells past the 5-column grid.
                LineString Row(int i) => new LineString(Enumerable.Range(0, vertices).Select(j => new Coordinate((j + 0.5) * 0.0001, (i + 0.5) * 0.0001)).ToArray());
                var rivers = new NamedGeometryCollection();
                rivers.AddNamedGeometry(new NamedGeometry("low", Row(1)));
                rivers.AddNamedGeometry(new NamedGeometry("high", Row(3)));
                rivers.SaveAs(files["rivers.xml"]);

                // Burns the low river along row 1, then the high one along row 3; nothing it
                // returns is checked.
                GridDataHandler.RiverBurnIn_v2(files["rivers.xml"], files["dtm.dat"], files["burnt.dat"], 6, 1, 0);

                // Cell (3,2) on the high river ends at 99, next to the 100 of its own row and not
                // near the 10 of the low river burnt before it, for either river length.
                Assert.Equal(99, new GridData(files["burnt.dat"]).Values[3, 2], 6);
            }
        }

        [Fact]
        public void BurnInV3StartsWhereALineFromOutsideEntersTheGrid()
        {
            using (var files = new TestFiles())
            {
                // Flat terrain at 100 in cells of 0.0001, saved because RiverBurnIn_v3 reads
                // files.
                TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5, 0.0001), (i, j) => 100).SaveAs(files["dtm.dat"]);
                var rivers = new NamedGeometryCollection();
                // The line starts at x = -0.0003, three cells west of the grid, and runs along y =
                // 0.00025, the centre of row 2, to the centre of column 4.
                rivers.AddNamedGeometry(new NamedGeometry("west", new LineString(new[] { new Coordinate(-0.0003, 0.00025), new Coordinate(0.00045, 0.00025) })));
                rivers.SaveAs(files["rivers.xml"]);

                GridDataHandler.RiverBurnIn_v3(files["rivers.xml"], files["dtm.dat"], files["burnt.dat"], 0.01);

                // The walk starts at (2,0) and drops about 0.11 per 11 m cell eastwards.
                var burnt = new GridData(files["burnt.dat"]);
                // Cell (2,0), where the line enters, keeps the terrain value.
                Assert.Equal(100, burnt.Values[2, 0], 6);
                // Four cells at about 0.11 each take off about 0.44, leaving roughly 99.56.
                Assert.InRange(burnt.Values[2, 4], 99.5, 99.6);
            }
        }

        [Fact]
        public void BurnInReportsMissingEdgeValues()
        {
            using (var files = new TestFiles())
            {
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => 100 - j);
                // Unmapping (2,0), the cell under the river's start, leaves no terrain value
                // there.
                dtm.Mapping[2, 0] = false;
                var river = new GeometryCollection(new Geometry[] { new LineString(new[] { new Coordinate(5, 25), new Coordinate(45, 25) }) });

                string error = GridDataHandler.RiverBurnIn_v4(river, null, dtm, files["burnt.dat"], 5, 0, 2,
                    GridDataFactory.GridInterpolationMethods.Triangulation, 0, -99, null, false, 0, NoProgress);

                Assert.StartsWith("Could not find topography values", error);
                // When this error is returned, no output grid is written.
                Assert.False(File.Exists(files["burnt.dat"]));
            }
        }

        [Fact]
        public void SectionsAreInterpolatedAlongTheCenterLine()
        {
            using (var files = new TestFiles())
            {
                // Writes the interpolated points to points.xyz; the straight line meets the up
                // section at x = 25 and the down section at x = 75.
                string error = GridDataHandler.RiverCrossSectionInterpolator(CenterLine(), WriteSections(files), files["points.xyz"], 25, 10);

                Assert.Equal("", error);
                var points = XYZPoints.CreateFromFile(files["points.xyz"]);
                // Single fails unless exactly one point lies at (50,55), halfway between the
                // sections on the center line.
                var middle = points.Geometries.Cast<Point>().Single(p => Math.Abs(p.X - 50) < 1e-6 && Math.Abs(p.Y - 55) < 1e-6);
                // Halfway between beds 5 and 3: (5 + 3) / 2 = 4.
                Assert.Equal(4, middle.Z, 6);
                var bank = points.Geometries.Cast<Point>().Single(p => Math.Abs(p.X - 50) < 1e-6 && Math.Abs(p.Y - 35) < 1e-6);
                // (50,35) sits 20 m south of the line, level with the sections' first points: (10
                // + 8) / 2 = 9.
                Assert.Equal(9, bank.Z, 6);
            }
        }

        [Fact]
        public void SectionsCrossingAMeanderTwiceTakeTheirBedCrossing()
        {
            using (var files = new TestFiles())
            {
                // East along y = 55 and back west along y = 70, so both sections cross the line twice.
                var line = new LineString(new[] { new Coordinate(0, 55), new Coordinate(100, 55), new Coordinate(100, 70), new Coordinate(0, 70) });

                Assert.Equal("", GridDataHandler.RiverCrossSectionInterpolator(line, WriteSections(files), files["points.xyz"], 25, 10));
                // The same line and sections file also go to DrainageNetworkGenerator with a flat
                // 10 by 10 DTM; both calls must return an empty error.
                Assert.Equal("", GridDataHandler.DrainageNetworkGenerator(line, TestFiles.MakeGridData(TestFiles.MakeGrid(10, 10), (i, j) => 20),
                    files["sections.dat"], files["network.dnt"], files["newdtm.dat"], 25, 10));

                var points = XYZPoints.CreateFromFile(files["points.xyz"]).Geometries.Cast<Point>();
                // The point halfway along the first leg still holds the blended bed 4, the same as
                // with a single crossing.
                Assert.Equal(4, points.Single(p => Math.Abs(p.X - 50) < 1e-6 && Math.Abs(p.Y - 55) < 1e-6).Z, 6);
                // The same station profile as in DrainageNetworkIsGeneratedFromSections, e.g. 4 =
                // (5 + 3) / 2 and 9 = (10 + 8) / 2.
                Assert.Contains("ELEVATION : 9.00 6.50 4.00 6.50 9.00 ", File.ReadAllText(files["network.dnt"]));
            }
        }

        [Fact]
        public void LeftBankLiesSouthOfAFallingCenterLine()
        {
            using (var files = new TestFiles())
            {
                // Sections rise from 1 at their south end through 0 at the river to 9 at their north end.
                File.WriteAllLines(files["sections.dat"], new[]
                {
                    "<BeginCrossSection>", "NAME   : up", "<<BeginSectionValues>>", "25 30 1", "25 50 0", "25 70 9", "<<EndSectionValues>>", "<EndCrossSection>",
                    "<BeginCrossSection>", "NAME   : down", "<<BeginSectionValues>>", "75 20 1", "75 40 0", "75 60 9", "<<EndSectionValues>>", "<EndCrossSection>",
                });
                // The line falls 0.2 per metre, y = 55 - 0.2x, through both beds: (25,50) and
                // (75,40).
                var line = new LineString(new[] { new Coordinate(0, 55), new Coordinate(100, 35) });

                // Neither call's error text is checked here.
                GridDataHandler.RiverCrossSectionInterpolator(line, files["sections.dat"], files["points.xyz"], 25, 10);
                GridDataHandler.DrainageNetworkGenerator(line, TestFiles.MakeGridData(TestFiles.MakeGrid(10, 10), (i, j) => 20),
                    files["sections.dat"], files["network.dnt"], files["newdtm.dat"], 25, 10);

                // Points with Z of 0.1 or less sit at or beside the bed, on neither side, so they
                // are dropped.
                var points = XYZPoints.CreateFromFile(files["points.xyz"]).Geometries.Cast<Point>().Where(p => p.Z > 0.1).ToList();
                Assert.NotEmpty(points);
                // A point is above 2 exactly when it lies north of the line, so the 9 ends land
                // north and the 1 ends land south.
                Assert.All(points, p => Assert.Equal(p.Z > 2, p.Y > 55 - 0.2 * p.X));
                // The station at (50,45) ends 20 m off the line in cells (2,4) to the south and (6,5) to the north.
                var newDtm = new GridData(files["newdtm.dat"]);
                // Cell (2,4), centre (45,25), gets the south end's 1 and cell (6,5), centre
                // (55,65), the north end's 9. Going 20 m across the line from (50,45) reaches
                // about (46.1,25.4) and (53.9,64.6).
                Assert.Equal(new[] { 1.0, 9 }, new[] { newDtm.Values[2, 4], newDtm.Values[6, 5] });
            }
        }

        [Fact]
        public void DrainageNetworkIsGeneratedFromSections()
        {
            using (var files = new TestFiles())
            {
                // A 10 by 10 grid of 10 m cells, flat at 20.
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(10, 10), (i, j) => 20);

                // A third section, north of the line, does not cross it and is left out.
                File.AppendAllLines(WriteSections(files), new[] { "<BeginCrossSection>", "NAME   : off", "<<BeginSectionValues>>", "50 60 9", "50 80 9", "<<EndSectionValues>>", "<EndCrossSection>" });
                // Besides network.dnt and newdtm.dat, the call writes network_1D2DMapping.txt and
                // sections_polygon.xml in the same folder, as checked below.
                string error = GridDataHandler.DrainageNetworkGenerator(CenterLine(), dtm, files["sections.dat"],
                    files["network.dnt"], files["newdtm.dat"], 25, 10);

                Assert.Equal("", error);
                string network = File.ReadAllText(files["network.dnt"]);
                // Stations at 25 and 50 m lie between the two sections, joined by one reach; the one at 50 m blends them half and half.
                Assert.Equal(2, network.Split(new[] { "<BeginNode>" }, StringSplitOptions.None).Length - 1);
                Assert.Equal(1, network.Split(new[] { "<BeginReach>" }, StringSplitOptions.None).Length - 1);
                // Halfway between the sections: 9 = (10 + 8) / 2 at the ends and 4 = (5 + 3) / 2
                // at the bed.
                Assert.Contains("ELEVATION : 9.00 6.50 4.00 6.50 9.00 ", network);
                string mapping = File.ReadAllText(files["network_1D2DMapping.txt"]);
                // The mapping numbers cells from 1, so GRID_I 6 and GRID_J 5 is cell (5,4), centre
                // (45,55), on the center line. The expected text uses the platform newline.
                Assert.Contains("GRID_I : 6\r\nGRID_J : 5".Replace("\r\n", Environment.NewLine), mapping);
                Assert.True(File.Exists(files["sections_polygon.xml"]));
                // The bank cells take the section's end elevation.
                var newDtm = new GridData(files["newdtm.dat"]);
                // Cell (3,4), centre (45,35), lies 20 m south of the line where the sections end,
                // and 9 is their blended end value.
                Assert.Equal(9, newDtm.Values[3, 4], 6);
                // Cell (5,5), centre (55,55), on the line keeps the DTM's 20.
                Assert.Equal(20, newDtm.Values[5, 5], 6);
            }
        }

        [Fact]
        public void LongReachLengthsAreWrittenWithoutGroupSeparators()
        {
            using (var files = new TestFiles())
            {
                // Sections 2950 m apart and a step of 1000 m give stations at 1000 and 2000 m.
                File.WriteAllLines(files["sections.dat"], new[]
                {
                    "<BeginCrossSection>", "NAME   : up", "<<BeginSectionValues>>", "25 35 10", "25 55 5", "25 75 10", "<<EndSectionValues>>", "<EndCrossSection>",
                    "<BeginCrossSection>", "NAME   : down", "<<BeginSectionValues>>", "2975 35 8", "2975 55 3", "2975 75 8", "<<EndSectionValues>>", "<EndCrossSection>",
                });
                // The line is 3000 m long and the sections cross it at 25 m and 2975 m.
                var line = new LineString(new[] { new Coordinate(0, 55), new Coordinate(3000, 55) });

                GridDataHandler.DrainageNetworkGenerator(line, TestFiles.MakeGridData(TestFiles.MakeGrid(10, 10), (i, j) => 20),
                    files["sections.dat"], files["network.dnt"], files["newdtm.dat"], 1000, 10);

                // The 1000 m reach is written as 1000.00 directly followed by a newline, with no
                // group separator as in 1,000.00.
                Assert.Contains("LENGTH              : 1000.00" + Environment.NewLine, File.ReadAllText(files["network.dnt"]));
            }
        }

        [Fact]
        public void RiverAreaFollowsTheBendBetweenSectionsAtTheLineEnds()
        {
            using (var files = new TestFiles())
            {
                // East along y = 45 to (65,45), then north to (65,95); 20 m wide sections at both ends.
                CrossSection Section(double x0, double y0, double x, double y, double x1, double y1) => new CrossSection
                {
                    SectionValues = new[] { new Point(x0, y0, 10), new Point(x, y, 5), new Point(x1, y1, 10) },
                    RiverIntersectionPoint = new Point(x, y),
                    TopWidth = 20,
                };
                // The first section crosses the line at its start (5,45) running north to south,
                // and the second at its end (65,95) running west to east; neither lies at the bend
                // (65,45).
                var river = new RiverInfo
                {
                    RiverCenterLinePoints = new[] { new Coordinate(5, 45), new Coordinate(65, 45), new Coordinate(65, 95) },
                    CrossSectionPointsList = new[] { Section(5, 55, 5, 45, 5, 35), Section(55, 95, 65, 95, 75, 95) },
                };

                // The bend cell (4,6), centre (65,45), lies about 38.4 m from the straight join of
                // (5,45) and (65,95), beyond half the 20 m top width, so only an area following
                // the line's bend reaches it.
                GridDataHandler.GenerateRiver2DMappingFileAndModifiedTerrain(new[] { river },
                    TestFiles.MakeGridData(TestFiles.MakeGrid(10, 10), (i, j) => 20), files["map.txt"], files["newdtm.dat"]);

                // The bend cell (4,6) lies in the river area.
                Assert.Equal(GridDataHandler.RiverNodeElev, new GridData(files["newdtm.dat"]).Values[4, 6]);
            }
        }

        [Fact]
        public void MarginCellsAreTiedToTheBanksOfTheNearestSegment()
        {
            using (var files = new TestFiles())
            {
                var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(10, 10), (i, j) => 20);
                // Sections across the line at a given x, bed on y = 55 and banks 20 m either side;
                // the map numbers the two start banks 1 and 3, as read below.
                CrossSection Section(double x) => new CrossSection
                {
                    RiverIntersectionPoint = new Point(x, 55),
                    StartBankIntersectionPoint = new Point(x, 35),
                    EndBankIntersectionPoint = new Point(x, 75),
                };
                // The river cells are rows 4 to 6 in full plus the single cell (3,3), so row 3
                // borders the river both from (3,3) and from row 4.
                var riverCells = dtm.GridDataPoints.Where(p => p.I >= 4 && p.I <= 6 || p.I == 3 && p.J == 3).ToList();
                // The polygon spans y = 40 to 70 over the whole grid width.
                var polygon = new Polygon(new LinearRing(new[] { new Coordinate(0, 40), new Coordinate(100, 40), new Coordinate(100, 70), new Coordinate(0, 70), new Coordinate(0, 40) }));

                // Writes map.txt and, as checked last, map_Margin.xyz beside it.
                GridDataHandler.Generate1D2DMap_v2(new[] { Section(25), Section(75) }, dtm, riverCells, polygon, files["map.txt"]);

                var lines = File.ReadAllLines(files["map.txt"]);
                Assert.Equal(2, lines.Count(l => l == "<BeginNodeGridPoint>"));
                // One node point per section and two bank points each, giving 2 and 4.
                Assert.Equal(4, lines.Count(l => l == "<BeginBankGridPoint>"));
                // Cell (3,4), centre (45,35), lies 20 m along the 50 m segment between start banks 1 and 3.
                int at = Enumerable.Range(0, lines.Length).First(n => lines[n] == "GRID_I : 4" && lines[n + 1] == "GRID_J : 5" && lines[n - 2] == "<BeginMarginGridPoint>");
                // 20 / 50 = 0.4 of the way from the section at x = 25 to the one at x = 75.
                Assert.Equal(new[] { "BGP_INTERPOLATION_1_ID : 1", "BGP_INTERPOLATION_2_ID : 3", "INTERPOLATION_FRACTION : 0.4" }, lines.Skip(at + 2).Take(3));
                // (3,4) also borders river cell (3,3) but is one margin point; (3,0) lies 20 m before the up bank.
                var margins = Enumerable.Range(0, lines.Length).Where(n => lines[n] == "<BeginMarginGridPoint>").Select(n => lines[n + 2] + " " + lines[n + 3]).ToList();
                Assert.Single(margins, "GRID_I : 4 GRID_J : 5");
                Assert.DoesNotContain("GRID_I : 4 GRID_J : 1", margins);
                Assert.True(File.Exists(files["map_Margin.xyz"]));
            }
        }
    }
}
