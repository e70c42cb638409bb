/*
 * Tests for the HDFFileHandler transforms: merging time series, interpolating to another grid,
 * refining into a nested grid, comparing two files and spreading Lagrangian particles onto a grid.
 * Most tests build small source files with the Write helper or a local Write3D. They run one
 * transform into a new path and read the result back through the handler or a raw HDFReader.
 * Source cells mostly hold value + i * 10 + j, so the expected numbers can be worked out by hand
 * from cell indices. Progress reports go to a Progress instance with no handler, and every call
 * passes CancellationToken.None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class HDFTransformTests
    {
        private static readonly DateTime T0 = new DateTime(2020, 1, 1);
        /// <summary>
        /// A Progress built without a callback, used to fill the progress parameter the transforms
        /// ask for; nothing reads its reports.
        /// </summary>
        private static readonly IProgress<Tuple<int, string>> NoProgress = new Progress<Tuple<int, string>>();

        /// <summary>
        /// Writes a salinity file on the given grid with one step per (hour, value) pair, at T0
        /// plus that hour, each cell holding value + i * 10 + j. A further grid data of 5 in every
        /// cell goes in as the last argument. Returns the path.
        /// </summary>
        private static string Write(TestFiles files, string name, Grid grid, params (int hour, double value)[] steps)
        {
            string path = files[name];
            var p = ParameterManager.Instance.GetByName("salinity");
            HDFFileHandler.WriteGridBasedHDFFile(path, p,
                steps.Select(s => TestFiles.MakeGridData(grid, (i, j) => s.value + i * 10 + j, T0.AddHours(s.hour))).ToList(),
                TestFiles.MakeGridData(grid, (i, j) => 5));
            return path;
        }

        [Fact]
        public void MergeDropsRepeatedBoundaryInstant()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 2);
                // The two files overlap at hour 1 with equal values, so the merged file must keep
                // that instant once: three instants, not four.
                string a = Write(files, "a.hdf5", grid, (0, 0), (1, 100));
                string b = Write(files, "b.hdf5", grid, (1, 100), (2, 200));
                string merged = files["m.hdf5"];

                HDFFileHandler.MergeHDFFiles(new[] { a, b }, merged, true);

                var file = HDFFileHandler.LoadGridBasedHDFFile(merged, "/Results");
                Assert.Equal(new[] { T0, T0.AddHours(1), T0.AddHours(2) }, file.HDFDataSets.Select(d => d.DataSetInstant).OrderBy(x => x));
                var last = HDFFileHandler.GetGridDataFromHDFFile(merged, ParameterManager.Instance.GetByName("salinity"), T0.AddHours(2));
                // Cell (1,1) at hour 2 comes from the second file: 200 + 1 * 10 + 1 = 211.
                Assert.Equal(211, last.Values[1, 1], 6);
            }
        }

        [Fact]
        public void InterpolateToCoarserGridAverages()
        {
            using (var files = new TestFiles())
            {
                string src = Write(files, "src.hdf5", TestFiles.MakeGrid(4, 4), (0, 0));
                // The destination has 2 x 2 cells of size 20 over a source of 4 x 4 cells of size
                // 10, so each coarse cell covers a 2 x 2 block of fine cells.
                var destination = TestFiles.MakeGridData(TestFiles.MakeGrid(2, 2, 20), (i, j) => 1);
                string dst = files["dst.hdf5"];

                HDFFileHandler.InterpolateHDFFileToNewGrid(src, destination, dst, GridDataFactory.GridInterpolationMethods.Average, NoProgress, CancellationToken.None);

                var gd = HDFFileHandler.GetGridDataFromHDFFile(dst, ParameterManager.Instance.GetByName("salinity"), T0);
                // Coarse cell (0,0) covers fine cells (0..1, 0..1): values 0, 1, 10, 11.
                Assert.Equal(5.5, gd.Values[0, 0], 6);
                // Coarse cell (1,1) covers fine cells holding 22, 23, 32 and 33, whose mean is
                // 27.5.
                Assert.Equal(27.5, gd.Values[1, 1], 6);
            }
        }

        [Fact]
        public void TriangulationFallsBackToDistanceOnlyForASparseLayer()
        {
            using (var files = new TestFiles())
            {
                var bathymetry = TestFiles.MakeGridData(TestFiles.MakeGrid(3, 3), (i, j) => 4);
                // Two layers over a 3 x 3 bathymetry of depth 4; index 0 is the bottom layer and
                // index 1 the top.
                var values = GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 2);
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                    {
                        // The bottom layer is wet in one cell only; the top one holds a plane.
                        values.Mapping[i, j, 0] = i + j == 0;
                        values.Values[i, j, 1] = i * 10 + j;
                    }
                values.Instant = T0;
                var writer = HDFFileHandler.StartGridBasedHDFFile(files["src.hdf5"], values, bathymetry);
                HDFFileHandler.AddGridData3DToGridBaseHDFFile(writer, values, ParameterManager.Instance.GetByName("nitrate"), 1);
                HDFFileHandler.CloseWriter(writer);

                // A single destination cell of size 24 has its centre at (12, 12). The source
                // cells have size 10, so their centres lie at 5, 15 and 25 on each axis.
                HDFFileHandler.InterpolateHDFFileToNewGrid(files["src.hdf5"], TestFiles.MakeGridData(TestFiles.MakeGrid(1, 1, 24), (i, j) => 1), files["dst.hdf5"],
                    GridDataFactory.GridInterpolationMethods.Triangulation, NoProgress, CancellationToken.None);

                // On the plane i * 10 + j, a point 0.7 cells along both axes gives 0.7 * 10 + 0.7
                // = 7.7 in the top layer. The bottom layer has one wet cell, and a single point
                // cannot form a triangle.
                using (var reader = new CalviNor.Utils.HDFReader(files["dst.hdf5"]))
                    // The plane at the centre (12, 12), 0.7 cells from the first centre each way.
                    Assert.Equal(7.7, reader.ReadDataSet3D_D("/Results/nitrate/nitrate_00001")[0, 0, 1], 6);
            }
        }

        [Fact]
        public void VerticalLayoutsFollowTheKeptInstants()
        {
            using (var files = new TestFiles())
            {
                var bathymetry = TestFiles.MakeGridData(TestFiles.MakeGrid(2, 2), (i, j) => 4);
                // Writes a one-layer nitrate file whose instants are the given hours, as steps
                // 1..n. The same layer object is reused with only its Instant changed between
                // steps.
                string Write3D(string name, params int[] hours)
                {
                    // Each instant's layout holds its hour at every face.
                    var layer = GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 1);
                    // Layouts go in as a list in the same order as the hours, so layout n + 1
                    // belongs to step n + 1.
                    var writer = HDFFileHandler.StartGridBasedHDFFile(files[name], layer, bathymetry, hours.Select(h => GridDataFactory.CreateBaseMatrix3D(bathymetry, h, h, 2)).ToList());
                    for (int n = 0; n < hours.Length; n++)
                    {
                        layer.Instant = T0.AddHours(hours[n]);
                        HDFFileHandler.AddGridData3DToGridBaseHDFFile(writer, layer, ParameterManager.Instance.GetByName("nitrate"), n + 1);
                    }
                    HDFFileHandler.CloseWriter(writer);
                    return files[name];
                }

                // Hours 0, 1, 2 and 2, 3, 4 merge into five instants once the repeated hour 2 is
                // dropped. Layouts therefore run 1..5, and Vertical_00004 belongs to hour 3.
                HDFFileHandler.MergeHDFFiles(new[] { Write3D("a.hdf5", 0, 1, 2), Write3D("b.hdf5", 2, 3, 4) }, files["m.hdf5"], true);
                // Only hours 3 and 4 are kept, so the output holds two layouts and the first
                // belongs to hour 3.
                HDFFileHandler.InterpolateHDFFileToNewGrid(files["m.hdf5"], TestFiles.MakeGridData(TestFiles.MakeGrid(1, 1, 20), (i, j) => 1), files["i.hdf5"],
                    GridDataFactory.GridInterpolationMethods.Average, NoProgress, CancellationToken.None, startDate: T0.AddHours(3), endDate: T0.AddHours(4));

                using (var merged = new CalviNor.Utils.HDFReader(files["m.hdf5"]))
                {
                    // There is no sixth layout, so the repeated instant's layout was dropped along
                    // with its data.
                    Assert.False(merged.CheckIfDataSetExists("/Grid/VerticalZ/Vertical_00006"));
                    Assert.Equal(3, merged.ReadDataSet3D_D("/Grid/VerticalZ/Vertical_00004")[1, 1, 0]);
                }
                using (var interpolated = new CalviNor.Utils.HDFReader(files["i.hdf5"]))
                {
                    Assert.False(interpolated.CheckIfDataSetExists("/Grid/VerticalZ/Vertical_00003"));
                    Assert.Equal(3, interpolated.ReadDataSet3D_D("/Grid/VerticalZ/Vertical_00001")[0, 0, 0]);
                }
            }
        }

        [Fact]
        public void RefineCopiesFatherValueToEachSonCell()
        {
            using (var files = new TestFiles())
            {
                var father = TestFiles.MakeGrid(2, 2);
                string src = Write(files, "father.hdf5", father, (0, 0));
                // Each father cell is split 2 x 2, so the 2 x 2 father grid becomes a 4 x 4 son
                // grid.
                var son = Grid.CreateNestedGrid(father, 2, 2);
                string dst = files["son.hdf5"];

                HDFFileHandler.RefineHDFFileInNewNestedGrid(src, son, 1, 1, 1, dst, NoProgress, CancellationToken.None);

                var gd = HDFFileHandler.GetGridDataFromHDFFile(dst, ParameterManager.Instance.GetByName("salinity"), T0);
                Assert.Equal(4, gd.Grid.IUB);
                // Son cell (r, c) takes father cell (r / 2, c / 2): (0,1) gets 0, (3,2) gets 11
                // and (2,0) gets 10.
                Assert.Equal(0, gd.Values[0, 1], 6);
                Assert.Equal(11, gd.Values[3, 2], 6);
                Assert.Equal(10, gd.Values[2, 0], 6);
            }
        }

        [Fact]
        public void CompareWritesDifferenceAndPercentage()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 2);
                // File a holds 10 + i * 10 + j and file b holds i * 10 + j, so OneMinus2 gives 10
                // in every cell.
                string a = Write(files, "a.hdf5", grid, (0, 10));
                string b = Write(files, "b.hdf5", grid, (0, 0));
                string diff = files["diff.hdf5"];
                string pct = files["pct.hdf5"];

                HDFFileHandler.CompareHDFFiles(a, b, diff, HDFFileHandler.DifferenceTypes.OneMinus2, NoProgress, CancellationToken.None);
                HDFFileHandler.CompareHDFFiles(a, b, pct, HDFFileHandler.DifferenceTypes.PercentageChange, NoProgress, CancellationToken.None);

                var p = ParameterManager.Instance.GetByName("salinity");
                Assert.Equal(10, HDFFileHandler.GetGridDataFromHDFFile(diff, p, T0).Values[1, 1], 6);
                // A fraction of the first file's value: cell (0,1) holds 11 and 1.
                Assert.Equal(10.0 / 11, HDFFileHandler.GetGridDataFromHDFFile(pct, p, T0).Values[0, 1], 6);
            }
        }
        [Fact]
        public void ThreeDimensionalFilesAreComparedLayerByLayer()
        {
            using (var files = new TestFiles())
            {
                var bathymetry = TestFiles.MakeGridData(TestFiles.MakeGrid(2, 2), (i, j) => 4);
                var p = ParameterManager.Instance.GetByName("nitrate");
                // Writes a two-layer nitrate file in which only column (1,0) carries offset + k in
                // layer k. The writer is started with a separate fresh matrix, and the values go
                // in as step 1.
                string Write3D(string name, double offset)
                {
                    var values = GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 2);
                    for (int k = 0; k < 2; k++)
                        values.Values[1, 0, k] = offset + k;
                    values.Instant = T0;
                    var writer = HDFFileHandler.StartGridBasedHDFFile(files[name], GridDataFactory.CreateBaseMatrix3D(bathymetry, -99, 0, 2), bathymetry);
                    HDFFileHandler.AddGridData3DToGridBaseHDFFile(writer, values, p, 1);
                    HDFFileHandler.CloseWriter(writer);
                    return files[name];
                }

                // Offsets 10 and 4 give 10, 11 against 4, 5, a difference of 6 in both layers.
                // Untouched cells hold 0 in both files, so they differ by 0.
                HDFFileHandler.CompareHDFFiles(Write3D("a.hdf5", 10), Write3D("b.hdf5", 4), files["d.hdf5"], HDFFileHandler.DifferenceTypes.OneMinus2, NoProgress, CancellationToken.None);

                var result = HDFFileHandler.LoadGridBasedHDFFile(files["d.hdf5"], "/Results");
                // The result holds a single dataset, read through GetGridData3D with the file's
                // first 3D mapping.
                var difference = result.GetGridData3D(result.HDFDataSets.Single().FullDataSetPath, result.MappingElements3D[0]);
                Assert.Equal(new[] { 6.0, 6.0 }, new[] { difference.Values[1, 0, 0], difference.Values[1, 0, 1] });
                Assert.Equal(0, difference.Values[0, 0, 1]);
            }
        }

        [Fact]
        public void LagrangianOilAmountIsSpreadOverCellVolume()
        {
            using (var files = new TestFiles())
            {
                // One 1 x 1 cell of depth 2; the vertical faces at 0 and -2 bound a single 2 m
                // layer.
                var bathymetry = TestFiles.MakeGridData(TestFiles.MakeGrid(1, 1), (i, j) => 2);
                var verticalZ = GridDataFactory.CreateBaseMatrix3D(bathymetry, 0, 0, 2);
                verticalZ.Values[0, 0, 1] = -2;
                var layer = GridDataFactory.CreateBaseMatrix3D(bathymetry, 0, 0, 1);
                layer.Instant = T0;
                var writer = HDFFileHandler.StartGridBasedHDFFile(files["water.hdf5"], layer, bathymetry, new[] { verticalZ });
                // An OpenPoints group, with one step copied from the layer's mapping, is added by
                // hand beside the grid.
                writer.CreateGroup("/Grid", "OpenPoints");
                writer.WriteDataSet("/Grid/OpenPoints", "OpenPoints_00001", layer.Mapping);
                HDFFileHandler.AddGridData3DToGridBaseHDFFile(writer, layer, ParameterManager.Instance.GetByName("temperature"), 1);
                HDFFileHandler.CloseWriter(writer);
                // The particle file holds one particle at (5, 5), depth -1, volume 1 and oil
                // amount 4. Each property sits in its own group under Group_1/Data_1D, and the
                // position groups are named differently from their datasets.
                using (var w = new CalviNor.Utils.HDFWriter(files["particles.hdf5"]))
                {
                    w.CreateGroup("/", "Time");
                    w.WriteDataSet("Time", "Time_00001", CalviNor.Utils.TimeFunctions.FloatFromTime(T0));
                    w.CreateGroup("/", "Results");
                    w.CreateGroup("/Results", "Group_1");
                    w.CreateGroup("/Results/Group_1", "Data_1D");
                    foreach (var (group, name, value) in new[] { ("X Pos", "X Position", 5.0), ("Y Pos", "Y Position", 5), ("Z Position", "Z Position", -1), ("Volume", "Volume", 1), ("amount_oil", "amount_oil", 4) })
                    {
                        w.CreateGroup("/Results/Group_1/Data_1D", group);
                        w.WriteDataSet("/Results/Group_1/Data_1D/" + group, name + "_00001", new[] { value });
                    }
                    w.Close();
                }

                // The amount dataset path is found through the particle loader. It is the only key
                // of the map given to the transform, paired with null.
                string amount = HDFFileHandler.LoadParticleBasedHDFFile(files["particles.hdf5"], "/Results").HDFDataSets.Single(d => d.DataSetName.StartsWith("amount")).FullDataSetPath;
                string error = HDFFileHandler.InterpolateLagrangianToNewGrid(files["particles.hdf5"], files["water.hdf5"], files["out.hdf5"],
                    new Dictionary<string, string> { { amount, null } }, bathymetry.Grid, 1, 1, 1, false, "Maximum", false, NoProgress, CancellationToken.None);

                // An empty string means the transform reported no error.
                Assert.Equal("", error);
                using (var reader = new CalviNor.Utils.HDFReader(files["out.hdf5"]))
                    // An amount of 4 in a 10 m x 10 m x 2 m cell.
                    Assert.Equal(0.02, reader.ReadDataSet3D_D("/Results/amount_oil/amount_oil_00001")[0, 0, 0], 6);
            }
        }
    }
}
