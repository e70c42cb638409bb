/*
 * Writes small HDF5 result files into a TestFiles temp folder, loads them back, and checks the
 * series and sections the handlers derive from them. The grid tests fill cells with lambdas that
 * encode each cell's indices in its value, so any extracted number points back to one cell. The
 * last test writes a drainage network file directly with HDFWriter. Every test writes and closes
 * its file before loading it, and the using block deletes the folder afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using CalviNor.Shared.Business.Views;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class SeriesFromResultsTests
    {
        /// <summary>
        /// Fixed base instant; every written time step is an offset from it, so expected instants
        /// and lookups can be worked out exactly.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2021, 6, 1);

        [Fact]
        public void SumSeriesCountsCellsWithinBounds()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 2);
                var p = ParameterManager.Instance.GetByName("water level");
                // Two steps of a 2 by 2 grid: i*2+j gives cells 0, 1, 2 and 3, and the second step
                // holds ten times those.
                HDFFileHandler.WriteGridBasedHDFFile(files["s.hdf5"], p, new[]
                {
                    TestFiles.MakeGridData(grid, (i, j) => i * 2 + j, T0),
                    TestFiles.MakeGridData(grid, (i, j) => 10 * (i * 2 + j), T0.AddHours(1)),
                });
                var file = HDFFileHandler.LoadGridBasedHDFFile(files["s.hdf5"], "/Results");

                // With no bounds every cell is summed: 0+1+2+3 = 6, then 0+10+20+30 = 60.
                var all = HDFFileHandler.GetSumTimeSeriesFromHDFFile(file, p);
                Assert.Equal(new[] { 6.0, 60.0 }, all.Values.Select(v => v.Value));

                // Cells 0..3: only 1 and 2 lie within [1, 2]; each counts as value*2+1.
                var bounded = HDFFileHandler.GetSumTimeSeriesFromHDFFile(file, p, 1, 2, 1, 1, 2);
                // Traced: cell 1 gives 1*2+1 = 3 and cell 2 gives 2*2+1 = 5, so the first step
                // sums to 8.
                Assert.Equal(8.0, bounded.Values[0].Value, 6);
            }
        }

        [Fact]
        public void FlowThroughSectionWeightsCrossedCells()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(3, 3);
                string path = files["f.hdf5"];
                var u = ParameterManager.Instance.GetByName("velocity U");
                var v = ParameterManager.Instance.GetByName("velocity V");
                // The writer starts from an all-zero field, then U and V are added; the file is
                // loaded only after the basin points are written and CloseWriter has run.
                var writer = HDFFileHandler.StartGridBasedHDFFile(path, TestFiles.MakeGridData(grid, (i, j) => 0));
                // U is 3 and V is 4 in every cell, so each cell's velocity magnitude is 5.
                HDFFileHandler.AddGridDataToGridBaseHDFFile(writer, TestFiles.MakeGridData(grid, (i, j) => 3, T0), u, 1);
                HDFFileHandler.AddGridDataToGridBaseHDFFile(writer, TestFiles.MakeGridData(grid, (i, j) => 4, T0), v, 1);
                writer.WriteDataSet("Grid", "BasinPoints", TestFiles.MakeGridData(grid, (i, j) => 0).Mapping);
                HDFFileHandler.CloseWriter(writer);
                var file = HDFFileHandler.LoadGridBasedHDFFile(path, "/Results");

                // Across the middle row: 5 m in the first cell, 10 m in the second, 5 m in the third.
                var line = new LineString(new[] { new Coordinate(5, 15), new Coordinate(25, 15) });
                var flow = HDFFileHandler.GetFlowThroughSection(file, u, v, line);

                // Expected total 10: a per-cell 5 scaled by the share of each 10 m cell the line
                // crosses, 5/10, 10/10 and 5/10.
                Assert.Equal(5 * 0.5 + 5 + 5 * 0.5, flow.Values.Single().Value, 6);
            }
        }

        [Fact]
        public void TimeSeriesAtGridPointTakesCellValues()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 3);
                var p = ParameterManager.Instance.GetByName("oxygen");
                // A 2 by 3 grid where i*10+j names the cell, so row 1, column 2 holds 12 at the
                // first step and 112 at the second.
                HDFFileHandler.WriteGridBasedHDFFile(files["t.hdf5"], p, new[]
                {
                    TestFiles.MakeGridData(grid, (i, j) => i * 10 + j, T0),
                    TestFiles.MakeGridData(grid, (i, j) => 100 + i * 10 + j, T0.AddDays(1)),
                });

                // Single requires exactly one series back for the one parameter in the file.
                var series = HDFFileHandler.ExtractTimeSeriesFromHdf(files["t.hdf5"], new GridPoint(grid, 1, 2)).Single();

                Assert.Equal(new[] { 12.0, 112.0 }, series.Values.Select(x => x.Value));
            }
        }

        [Fact]
        public void VerticalCutAlongRowHasOneCellPerLayer()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 3);
                var bathymetry = TestFiles.MakeGridData(grid, (i, j) => 4);
                var base3D = GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 2);
                // Faces at -4, -2 and 0 for every column: 2 layers of 2 m.
                var verticalZ = GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 3);
                for (int i = 0; i < 2; i++)
                    for (int j = 0; j < 3; j++)
                        for (int k = 0; k < 3; k++)
                            verticalZ.Values[i, j, k] = -4 + 2 * k;
                // Only row 0 receives temperatures; 10*j+k makes each value name its column j and
                // layer k.
                var temperature = GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 2);
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 2; k++)
                        temperature.Values[0, j, k] = 10 * j + k;
                // GetGridDataFromHDFFile matches on this instant when the cut is read back.
                temperature.Instant = T0;
                var p = ParameterManager.Instance.GetByName("temperature");

                var writer = HDFFileHandler.StartGridBasedHDFFile(files["3d.hdf5"], base3D, bathymetry, new[] { verticalZ });
                HDFFileHandler.AddGridData3DToGridBaseHDFFile(writer, temperature, p, 1);
                HDFFileHandler.CloseWriter(writer);

                // I, J and K are 1-based here: I = 1 selects row 0, the only row with
                // temperatures, J spans all 3 columns and K both layers.
                var config = new VerticalCutConfiguration { Geographic = false, Inverted = false, StartI = 1, EndI = 1, StartJ = 1, EndJ = 3, StartK = 1, EndK = 2 };
                HDFFileHandler.CreateVerticalFileAlongGridAxis(files["cut.hdf5"], config, files["3d.hdf5"], "temperature", null, null, new Progress<Tuple<int, string>>(), CancellationToken.None);

                var cut = HDFFileHandler.GetGridDataFromHDFFile(files["cut.hdf5"], p, T0);
                // The cut has layers as rows and the columns of the chosen row as columns: 2 by 3.
                Assert.Equal(2, cut.Grid.IUB);
                Assert.Equal(3, cut.Grid.JUB);
                // Cut cell [1, 2] is layer k = 1 of column j = 2: 10*2+1 = 21.
                Assert.Equal(21, cut.Values[1, 2], 6);
                // The bottom face at -4 m, exaggerated 10 times by default.
                Assert.Equal(-40, cut.Grid.ConnectionY[0, 0], 6);

                // Top and bottom match the outermost vertical faces, 0 and -4.
                HDFFileHandler.GetDomainTopAndBottomValue(files["3d.hdf5"], false, out double top, out double bottom);
                Assert.Equal(0, top, 6);
                Assert.Equal(-4, bottom, 6);
            }
        }

        [Fact]
        public void NetworkSeriesTakesDownstreamReachOfNearestNode()
        {
            using (var files = new TestFiles())
            {
                string path = files["n.hdf5"];
                // Node and reach arrays are parallel by position; reaches refer to nodes by ID
                // through Up and Down.
                using (var w = new HDFWriter(path))
                {
                    w.CreateGroup("/", "Nodes");
                    w.CreateGroup("/", "Reaches");
                    w.CreateGroup("/", "Time");
                    w.CreateGroup("/", "Results");
                    w.CreateGroup("/Results", "channel flow");
                    w.WriteDataSet("Nodes", "ID", new[] { 1, 2, 3 });
                    w.WriteDataSet("Nodes", "X", new[] { 0.0, 100, 200 });
                    w.WriteDataSet("Nodes", "Y", new[] { 0.0, 0, 0 });
                    w.WriteDataSet("Reaches", "ID", new[] { 1, 2 });
                    w.WriteDataSet("Reaches", "Up", new[] { 1, 2 });
                    w.WriteDataSet("Reaches", "Down", new[] { 2, 3 });
                    for (int t = 1; t <= 2; t++)
                    {
                        // Time and result datasets share the five-digit step suffix, so step t's
                        // flows belong to the instant T0 plus t hours.
                        w.WriteDataSet("Time", "Time_" + t.ToString("00000"), TimeFunctions.FloatFromTime(T0.AddHours(t)));
                        // One value per reach, in reach order: reach 1 carries 1.5*t and reach 2
                        // carries 7*t.
                        w.WriteDataSet("/Results/channel flow", "channel flow_" + t.ToString("00000"), new[] { 1.5 * t, 7.0 * t });
                    }
                    w.Close();
                }

                var file = HDFFileHandler.LoadNetworkBasedHDFFile(path, "/Results");
                var p = file.ParameterInFile.Single(x => x.Name == "channel flow");
                // Point (95, 3) is nearest to node 2 at (100, 0); reach 2 starts there, so its
                // series is 7, 14.
                var atNode2 = DrainageNetworkHandler.GetTimeSeriesFromHDFFile(file, p, new Point(95, 3));
                var onReach1 = DrainageNetworkHandler.GetTimeSeriesFromHDFFile(file, p, file.Network.Reaches.First(r => r.ID == 1));

                Assert.Equal(new[] { 7.0, 14.0 }, atNode2.Values.Select(x => x.Value));
                // Node 3 is nearest here and starts no reach, yet the expected values are those of
                // reach 2, which ends there.
                Assert.Equal(new[] { 7.0, 14.0 }, DrainageNetworkHandler.GetTimeSeriesFromHDFFile(file, p, new Point(199, 0)).Values.Select(x => x.Value));
                // Passing a reach reads that reach's values directly: 1.5, 3.
                Assert.Equal(new[] { 1.5, 3.0 }, onReach1.Values.Select(x => x.Value));
                Assert.Contains(p, file.VectorParameterInFile);
            }
        }
    }
}
