/*
 * Checks Grid and GridData. On Grid, the tests cover reading the key-value grid format and
 * building constant, variable and connection-based grids. They also cover nesting, clipping and
 * distorting grids, and saving and reading them back, including under pt-PT culture. The rest
 * cover the geographic centre written for a UTM grid, GridData files with unmapped cells, point
 * interpolation, copying through GridDataASCII and DataContractSerializer, and the extremes of a
 * large grid.
 */
using System;
using System.Globalization;
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class GridTests
    {
        /// <summary>
        /// ILB_IUB 1 2 and JLB_JUB 1 3 give two rows of 20 m and three columns of 10 m from
        /// (100,200), so x runs 100 to 130 and y runs 200 to 240.
        /// </summary>
        private const string ConstantGrid =
            "COMENT1 : test grid\n" +
            "COORD_TIP : 5\n" +
            "ILB_IUB : 1 2\n" +
            "JLB_JUB : 1 3\n" +
            "ORIGIN : 100 200\n" +
            "GRID_ANGLE : 0\n" +
            "CONSTANT_SPACING_X : 1\n" +
            "CONSTANT_SPACING_Y : 1\n" +
            "DX : 10\n" +
            "DY : 20\n";

        [Fact]
        public void GridFile_ReadBuiltNestedClippedSavedAndReadBack()
        {
            using (var dir = new TestFolder())
            {
                var grid = new Grid(dir.File("a.grd", ConstantGrid));
                Assert.Equal(Grid.GridTypes.ConstantSpacing, grid.GridType);
                Assert.Equal(2, grid.IUB);
                Assert.Equal(3, grid.JUB);
                // Centre of (1,1): 100 + 1.5 * 10 = 115 and 200 + 1.5 * 20 = 230.
                Assert.Equal(new Coordinate(115, 230), grid.GetCenter(1, 1));
                Assert.Equal(new Envelope(100, 130, 200, 240), grid.Envelope);
                // x 119 falls in column 1 (110 to 120) and y 201 in row 0 (200 to 220).
                var gp = grid.GetGridPoint(new Point(119, 201));
                Assert.Equal(0, gp.I);
                Assert.Equal(1, gp.J);

                // Splitting each cell in two both ways keeps the envelope and halves the 10 m
                // spacing to 5.
                var nested = Grid.CreateNestedGrid(grid, 2, 2);
                Assert.Equal(grid.Envelope, nested.Envelope);
                Assert.Equal(5.0, nested.MinGridSpacingX, 9);

                // The clip keeps row 1 and columns 1 to 2, so x runs 110 to 130 and y runs 220 to
                // 240.
                var clipped = grid.ClipGrid(1, 1, 1, 2);
                Assert.Equal(new Envelope(110, 130, 220, 240), clipped.Envelope);

                // Three x edges and two y edges give one row of two columns, 1.5 and 2.5 wide.
                var variable = Grid.BuildVariableGrid(0, 0, 0, new[] { 0.0, 1.5, 4.0 }, new[] { 0.0, 2.0 }, 5, null);
                variable.FileName = dir.File("v.grd");
                variable.Save();
                var read = new Grid(variable.FileName);
                Assert.Equal(Grid.GridTypes.FromVector, read.GridType);
                Assert.Equal(variable.ConnectionX, read.ConnectionX);
                Assert.Equal(variable.ConnectionY, read.ConnectionY);
                // Nesting by 2 and 1 doubles the two columns to four within the same envelope.
                var nestedVariable = Grid.CreateNestedGrid(read, 2, 1);
                Assert.Equal(4, nestedVariable.JUB);
                Assert.Equal(read.Envelope, nestedVariable.Envelope);
            }
        }

        [Fact]
        public void GridFile_WithUndefinedCorners_HasNoPolygonThere()
        {
            var connX = new double[,] { { 0, 1, 2 }, { 0, 1, double.NaN } };
            var connY = new double[,] { { 0, 0, 0 }, { 1, 1, double.NaN } };
            // Corner connections of a 1 by 2 grid; the NaN corner (1,2) belongs only to cell
            // (0,1).
            var grid = Grid.BuildVariableGridFromConnections(connX, connY, 5);
            using (var dir = new TestFolder())
            {
                grid.FileName = dir.File("g.grd");
                grid.Save();
                var read = new Grid(grid.FileName);

                Assert.Equal(Grid.GridTypes.Generic, read.GridType);
                // Cell (0,0) has all four corners and gets a polygon, while (0,1) lacks one and
                // gets none.
                Assert.NotNull(read.GetPolygon(0, 0));
                Assert.Null(read.GetPolygon(0, 1));
#pragma warning disable 618
                // Only the one complete cell makes up the geometry.
                Assert.Equal(1, read.Geometry.NumGeometries);
#pragma warning restore 618

                // NaN corners become -9.9e15, while defined ones such as 1.0 stay.
                read.SetConnectionFromNaNToValues();
                Assert.Equal(-9.9e15, read.ConnectionX[1, 2]);
                Assert.Equal(-9.9e15, read.ConnectionY[1, 2]);
                Assert.Equal(1.0, read.ConnectionX[1, 1]);
            }
        }

        [Fact]
        public void RotatedNestedGrid_SplitsTheSpacing()
        {
            var grid = Grid.BuildConstantGrid(0, 0, 30, 10, 10, 2, 3, 5, null);

            // Even rotated 30 degrees, nesting halves Dx from 10 to 5.
            Assert.Equal(5.0, Grid.CreateNestedGrid(grid, 2, 2).Dx, 9);
        }

        [Fact]
        public void NestedFatherGrid_JoinsStepCellsIntoOne()
        {
            var grid = Grid.BuildConstantGrid(0, 0, 0, 10, 10, 4, 4, 5, null);

            // Each 2 by 2 group of 10 m cells becomes one 20 m cell, so the second connection in
            // each direction lies at 20.
            var father = Grid.BuildNestedFatherGrid(grid, 2, 2, 5);

            Assert.Equal(20.0, father.ConnectionX[0, 1], 9);
            Assert.Equal(20.0, father.ConnectionY[1, 0], 9);
        }

        [Fact]
        public void DistortedGrid_RecomputesItsSpacingAndBoundary()
        {
            // 20 columns and 10 rows of 10 m give a width of 200.
            var grid = Grid.BuildConstantGrid(0, 0, 0, 10, 10, 20, 10, 5, null);
            Assert.Equal(10.0, grid.MinGridSpacing);
            Assert.Equal(200.0, grid.BoundaryPolygon.EnvelopeInternal.Width);

            // Afterwards the smallest spacing and the boundary width are both halved, 10 to 5 and
            // 200 to 100.
            grid.DistortGrid(0.5, 1);

            Assert.Equal(5.0, grid.MinGridSpacing);
            Assert.Equal(100.0, grid.BoundaryPolygon.EnvelopeInternal.Width);
        }

        [Fact]
        public void GridFiles_SavedUnderPortugueseCulture_ReadBack()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pt-PT");
            try
            {
                using (var dir = new TestFolder())
                {
                    // Non-integer origin, spacings and value make the decimal separator matter in
                    // the written file.
                    var data = new GridData(Grid.BuildVariableGrid(0.5, 0, 0, new[] { 0.0, 1.5 }, new[] { 0.0, 2.5 }, 5, null), 0.5);
                    data.SaveAs(dir.File("v.dat"));
                    var generic = Grid.BuildVariableGridFromConnections(new[,] { { 0, 1.5 }, { 0, 1.5 } }, new[,] { { 0, 0 }, { 2.5, 2.5 } }, 5);
                    generic.FileName = dir.File("g.grd");
                    generic.Save();

                    // Both files are read back while pt-PT is still the current culture.
                    var read = new GridData(data.FileName);
                    Assert.Equal(data.Grid.ConnectionX, read.Grid.ConnectionX);
                    Assert.Equal(data.Values, read.Values);
                    Assert.Equal(generic.ConnectionX, new Grid(generic.FileName).ConnectionX);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NotAGridFile_IsReported()
        {
            using (var dir = new TestFolder())
            {
                // A file with none of the grid keys.
                var file = dir.File("bad.grd", "NOTHING : here\n");
                Assert.False(Grid.IsGridFile(file));
                Assert.Throws<System.IO.InvalidDataException>(() => new Grid(file));
            }
        }

        [Fact]
        public void UtmGrid_GetsItsGeographicCentre()
        {
            // UTM zone 29, 2 by 2 cells of 1 km from (500000, 4500000).
            var grid = Grid.BuildConstantGrid(500000, 4500000, 0, 1000, 1000, 2, 2, 2, null, 29);

            var text = grid.SerializeToString();

            Assert.Contains("+zone=29", grid.ProjProjectionString);
            // The centre (501000, 4501000) lies 1 km east of zone 29's central meridian at 9
            // degrees west, so the longitude is just east of -9.
            Assert.Equal(-8.988, Key(text, "LONGITUDE"), 3);
            Assert.Equal(40.660, Key(text, "LATITUDE"), 3);
        }

        /// <summary>
        /// Reads the text after the first "KEY :" and parses it with the invariant culture.
        /// </summary>
        private static double Key(string text, string key)
        {
            var m = System.Text.RegularExpressions.Regex.Match(text, key + @"\s*:\s*(\S+)");
            return double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void GridDataFile_SavedReadAndInterpolated()
        {
            using (var dir = new TestFolder())
            {
                var grid = new Grid(dir.File("a.grd", ConstantGrid));
                var data = new GridData(grid);
                for (int i = 0; i < grid.IUB; i++)
                    for (int j = 0; j < grid.JUB; j++)
                        data.Values[i, j] = 10 * i + j;
                // Values 10i + j make row 0 read 0, 1, 2 and row 1 read 10, 11, 12; cell (1,2) is
                // then set to -99 and the fill value to -90.
                data.Values[1, 2] = -99;
                data.FillValue = -90;
                data.SaveAs(dir.File("a.dat"));

                var read = new GridData(dir.File("a.dat"));
                Assert.Equal(data.Values, read.Values);
                // The -99 cell reads back as unmapped.
                Assert.False(read.Mapping[1, 2]);
                // At the centre of (1,1) the result is that cell's own 11.
                Assert.Equal(11.0, read.GetInterpolatedValue(new Point(115, 230)));
                // Inverse distances to the centres of [1,0]=10, [1,1]=11 (5 away) and [0,1]=1, [0,0]=0 (20.6 away).
                Assert.Equal(8.548059, read.GetInterpolatedValue(new Point(110, 230)), 6);
                // At the centre of the unmapped cell (1,2) the fill value comes back.
                Assert.Equal(-90.0, read.GetInterpolatedValue(new Point(125, 230)));
                // (0,0) lies outside the grid.
                Assert.Equal(double.MinValue, read.GetInterpolatedValue(new Point(0, 0)));

                // Setting the ASCII text alone rebuilds both the values and the grid.
                var clone = new GridData { GridDataASCII = read.GridDataASCII };
                Assert.Equal(read.Values, clone.Values);
                Assert.Equal(read.Grid.ConnectionX, clone.Grid.ConnectionX);

                // The data contract builds its copy without the constructor; the extremes are still computed.
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(GridData));
                var stream = new System.IO.MemoryStream();
                // Temp files present before writing, so any file the serializer leaves behind
                // shows up as new.
                var tempFiles = System.IO.Directory.GetFiles(System.IO.Path.GetTempPath(), "tmp*.tmp");
                serializer.WriteObject(stream, read);
                Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.GetTempPath(), "tmp*.tmp").Except(tempFiles));
                stream.Position = 0;
                var contractCopy = (GridData)serializer.ReadObject(stream);
                // The extremes of the mapped cells 0, 1, 2, 10 and 11 are 11 and 0, with the
                // unmapped -99 left out.
                Assert.Equal(11.0, contractCopy.Maximum);
                Assert.Equal(0.0, contractCopy.Mininum);
            }
        }

        [Fact]
        public void GridData_SerialisedThenSaved_KeepsItsFile()
        {
            using (var dir = new TestFolder())
            {
                var data = new GridData(new Grid(dir.File("a.grd", ConstantGrid)));
                data.SaveAs(dir.File("a.dat"));
                Assert.NotEmpty(data.GridDataASCII);

                // Producing the ASCII text leaves FileName on the saved path.
                Assert.Equal(dir.File("a.dat"), data.FileName);
            }
        }

        [Fact]
        public void GridData_MinimumAndMaximum_OfALargeGrid()
        {
            // Both extremes lie in the last row; the rows are scanned in parallel.
            var grid = Grid.BuildConstantGrid(0, 0, 0, 1, 1, 50, 4000, 5, null);
            var data = new GridData(grid);
            for (int i = 0; i < grid.IUB; i++)
                for (int j = 0; j < grid.JUB; j++)
                    data.Values[i, j] = (j % 2 == 0 ? 1 : -1) * (50 * i + j);
            for (int n = 0; n < 50; n++)
            {
                // The reset makes each read recompute the extremes, so all 50 rounds rerun the
                // parallel scan.
                data.ResetDerivateProperties();
                // In the last row, i = 3999, column 49 gives -(199950 + 49) = -199999.
                Assert.Equal(-199999.0, data.Mininum);
                data.ResetDerivateProperties();
                // Column 48 of the last row gives 199950 + 48 = 199998.
                Assert.Equal(199998.0, data.Maximum);
            }
        }
    }
}
