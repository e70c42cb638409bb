/*
 * Tests of GridDataFactory filling and GridDataHandler editing grids on small regular grids.
 * Target and the TestFiles helpers give grids where Values[i, j] has i going up in y and j going
 * right in x, with 10 m cells unless a size is given. Each test checks a few cells against values
 * worked out by hand: weighted means, planes, block averages or window means. Handler methods that
 * write a file are checked by loading that file back as GridData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class GridInterpolationTests
    {
        // 2 x 2 cells of 10 m: centres (5,5) (15,5) (5,15) (15,15).
        private static GridData Target() => GridDataFactory.CreateAllOpenBaseMatrix(TestFiles.MakeGrid(2, 2), 0);

        /// <summary>
        /// Reads the numbers three at a time as x, y, z, so the count must be a multiple of three.
        /// </summary>
        private static IList<Coordinate> Points(params double[] xyz)
        {
            var list = new List<Coordinate>();
            for (int n = 0; n < xyz.Length; n += 3)
                list.Add(new CoordinateZ(xyz[n], xyz[n + 1], xyz[n + 2]));
            return list;
        }

        [Fact]
        public void InverseDistanceWeighting()
        {
            var gd = Target();
            GridDataFactory.FillGridDataByIWD(gd, Points(0, 0, 0, 20, 0, 10, 5, 15, 7));
            // (5,15) holds a source point; (5,5) weighs 0, 10 and 7 by 1/d^2 = 1/50, 1/250, 1/100.
            Assert.Equal(7, gd.Values[1, 0], 9);
            // The zero-valued point adds nothing to the numerator: (0.04 + 0.07) / 0.034 ≈ 3.235.
            Assert.Equal((10 / 250.0 + 7 / 100.0) / (1 / 50.0 + 1 / 250.0 + 1 / 100.0), gd.Values[0, 0], 9);
        }

        [Fact]
        public void TriangulationReproducesAPlane()
        {
            var gd = Target();
            // All four points lie on z = x + 2y, so the centres (5,5), (15,5) and (15,15) must
            // give 15, 25 and 45 exactly.
            GridDataFactory.FillGridDataByTriangulation(gd, Points(0, 0, 0, 20, 0, 20, 0, 20, 40, 20, 20, 60), -99);
            Assert.Equal(15, gd.Values[0, 0], 9);
            Assert.Equal(25, gd.Values[0, 1], 9);
            Assert.Equal(45, gd.Values[1, 1], 9);
        }

        [Fact]
        public void TriangulationExtrapolatesOutsideTheHull()
        {
            var gd = Target();
            // The triangle covers only the lower-left half; (15,15) lies outside it.
            GridDataFactory.FillGridDataByTriangulation(gd, Points(0, 0, 1, 20, 0, 1, 0, 20, 1), -99, double.NaN, null, true);
            Assert.Equal(1, gd.Values[0, 0], 9);
            // With the last argument true, the cell outside the hull still gets the constant 1.
            Assert.Equal(1, gd.Values[1, 1], 9);
        }

        [Fact]
        public void NearestAverageAndMinimum()
        {
            var nearest = Target();
            // (5,5) is nearer to (0,0), which holds 1, and (15,15) is nearer to (20,20), which
            // holds 2.
            GridDataFactory.FillGridDataByNearest(nearest, Points(0, 0, 1, 20, 20, 2));
            Assert.Equal(new[] { 1.0, 2.0 }, new[] { nearest.Values[0, 0], nearest.Values[1, 1] });

            // The first two points fall in cell [0,0], giving an average of 6 and a minimum of 4;
            // (12,12) falls in [1,1] with 5; [0,1] has no point and gets -99.
            var points = Points(2, 2, 4, 3, 3, 8, 12, 12, 5);
            var average = Target();
            GridDataFactory.FillGridDataByAverage(average, points, -99);
            var minimum = Target();
            GridDataFactory.FillGridDataByMinimum(minimum, points, -99);
            Assert.Equal(new[] { 6.0, -99, 5 }, new[] { average.Values[0, 0], average.Values[0, 1], average.Values[1, 1] });
            Assert.Equal(new[] { 4.0, -99, 5 }, new[] { minimum.Values[0, 0], minimum.Values[0, 1], minimum.Values[1, 1] });
        }

        [Fact]
        public void BilinearRefinesOverTheSameExtent()
        {
            // Centres (10,10) (30,10) (10,30) (30,30) on the plane z = x + 2y.
            var coarse = TestFiles.MakeGridData(TestFiles.MakeGrid(2, 2, 20), (i, j) => 30 + 20 * j + 40 * i);
            var fine = GridDataFactory.CreateAllOpenBaseMatrix(TestFiles.MakeGrid(4, 4), 0);

            GridDataFactory.FillGridDataByBilinearInterpolation(coarse, fine);

            // Fine centre (15,15) gives 15 + 30 = 45, and (25,25) gives 25 + 50 = 75.
            Assert.Equal(45, fine.Values[1, 1], 9);
            Assert.Equal(75, fine.Values[2, 2], 9);
            // Edge cells have no corner set and are filled from the others.
            Assert.InRange(fine.Values[0, 0], 45, 75);
            // Passing the grids the other way round, with the coarse grid as the target, throws.
            Assert.Throws<Exception>(() => GridDataFactory.FillGridDataByBilinearInterpolation(fine, coarse));
        }

        [Fact]
        public void FatherAveragesItsBlockOfSons()
        {
            // 4 x 6 sons over 2 x 2 fathers: blocks of 2 rows by 3 columns.
            var son = TestFiles.MakeGridData(TestFiles.MakeGrid(4, 6), (i, j) => 10 * i + j);
            var father = Target();
            var mapped = Target();

            GridDataFactory.FillFatherGridDataBySonAverage(son, father);
            GridDataFactory.FillFatherGridDataValuesAndMappingBySonAverage(son, mapped);

            // Father [0,0] averages 0, 1, 2, 10, 11, 12 = 6; [1,1] averages 23, 24, 25, 33, 34, 35
            // = 29.
            Assert.Equal(new[] { 6.0, 9, 26, 29 }, new[] { father.Values[0, 0], father.Values[0, 1], father.Values[1, 0], father.Values[1, 1] });
            Assert.Equal(29, mapped.Values[1, 1], 9);
        }

        [Fact]
        public void AsciiGridIsReadBottomRowFirst()
        {
            using (var files = new TestFiles())
            {
                File.WriteAllLines(files["g.asc"], new[]
                {
                    "ncols 3", "nrows 2", "xllcorner 100", "yllcorner 200", "cellsize 10", "NODATA_value -9999",
                    "1 2 3", "4 -9999 6",
                });

                // The text row "4 -9999 6" is the bottom one, so it becomes row 0, and its no-data
                // cell is unmapped.
                var gd = GridDataFactory.CreateFromASCIIGrid(files["g.asc"]);

                // IUB and JUB equal the row and column counts, 2 and 3.
                Assert.Equal(2, gd.Grid.IUB);
                Assert.Equal(3, gd.Grid.JUB);
                Assert.Equal(new[] { 4.0, 6, 1, 3 }, new[] { gd.Values[0, 0], gd.Values[0, 2], gd.Values[1, 0], gd.Values[1, 2] });
                Assert.False(gd.Mapping[0, 1]);
                // Centres are half a cell in from the corner: x = 100 + 5 and y = 200 + 10 + 5.
                Assert.Equal(105, gd.Grid.GetCenter(0, 0).X, 9);
                Assert.Equal(215, gd.Grid.GetCenter(1, 0).Y, 9);
            }
        }

        [Fact]
        public void ClipKeepsTheChosenCells()
        {
            var gd = TestFiles.MakeGridData(TestFiles.MakeGrid(4, 4), (i, j) => i * 10 + j);
            gd.Mapping[2, 1] = false;

            // Keeps rows 1 to 2 and columns 1 to 3, giving a 2 × 3 result whose [0,0] is 11 and
            // [1,2] is 23; the unmapped [2,1] becomes [1,0].
            var clipped = GridDataHandler.ClipGridData(gd, 1, 2, 1, 3);

            Assert.Equal(2, clipped.Grid.IUB);
            Assert.Equal(3, clipped.Grid.JUB);
            Assert.Equal(11, clipped.Values[0, 0]);
            Assert.Equal(23, clipped.Values[1, 2]);
            Assert.False(clipped.Mapping[1, 0]);
        }

        [Fact]
        public void SmoothBlendsWithTheWindowMean()
        {
            using (var files = new TestFiles())
            {
                var gd = TestFiles.MakeGridData(TestFiles.MakeGrid(3, 3), (i, j) => i == 1 && j == 1 ? 10 : 1);

                // Centre: its 3 × 3 window sums to 18, a mean of 2, and 0.5 × 10 + 0.5 × 2 = 6.
                // The corner window holds only the 4 cells inside the grid, summing to 13.
                GridDataHandler.SmoothGridData(gd, files["smooth.dat"], 1, 0.5);

                var smooth = new GridData(files["smooth.dat"]);
                Assert.Equal(0.5 * 10 + 0.5 * 18 / 9, smooth.Values[1, 1], 6);
                Assert.Equal(0.5 * 1 + 0.5 * 13 / 4, smooth.Values[0, 0], 6);
            }
        }

        [Fact]
        public void DenoiseReplacesTheOutlier()
        {
            using (var files = new TestFiles())
            {
                var gd = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => i == 2 && j == 2 ? 50 : 10 + j);
                // The grid is saved and reloaded, so denoising works on the grid as read from
                // file.
                gd.SaveAs(files["dtm.dat"]);

                GridDataHandler.DenoiseGridData(new GridData(files["dtm.dat"]), files["denoised.dat"], 1, 0.5);

                var denoised = new GridData(files["denoised.dat"]);
                // The outlier 50 becomes 12, the value of its column; its neighbour [2,3] keeps
                // 13.
                Assert.Equal(12, denoised.Values[2, 2], 3);
                Assert.Equal(13, denoised.Values[2, 3], 3);
            }
        }

        [Fact]
        public void UndefinedCellsAreTriangulated()
        {
            using (var files = new TestFiles())
            {
                var gd = TestFiles.MakeGridData(TestFiles.MakeGrid(3, 3), (i, j) => 2 * i + j);
                // The test treats -55 as undefined. Triangulating the neighbours on the plane 2i +
                // j gives 3 at [1,1].
                gd.Values[1, 1] = -55;

                GridDataHandler.ReInterpolateUndefinedGridPoints(gd, files["filled.dat"]);

                var filled = new GridData(files["filled.dat"]);
                Assert.Equal(3, filled.Values[1, 1], 6);
            }
        }

        [Fact]
        public void ReinterpolateToNewGridByNearest()
        {
            var original = TestFiles.MakeGridData(TestFiles.MakeGrid(2, 2, 20), (i, j) => 10 * i + j);
            original.Mapping[1, 1] = false;

            // The coarse grid uses 20 m cells holding 0, 1, 10, 11. Fine centre (35,5) falls in
            // coarse [0,1] and gets 1, (5,35) falls in [1,0] and gets 10, and (35,35) falls in the
            // unmapped [1,1] and stays unmapped.
            var result = GridDataHandler.ReinterpolateToNewGrid(original, TestFiles.MakeGrid(4, 4), 5);

            Assert.Equal(1, result.Values[0, 3]);
            Assert.Equal(10, result.Values[3, 0]);
            Assert.False(result.Mapping[3, 3]);
        }
    }
}
