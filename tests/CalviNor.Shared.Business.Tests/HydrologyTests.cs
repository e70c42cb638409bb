using System;
using System.Linq;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class HydrologyTests
    {
        // A 5 x 5 DTM of 10 m cells falling 1 m per column to the east, with a gentle valley along row 2.
        private static GridData Valley()
        {
            return TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => 100 - j + 0.1 * Math.Abs(i - 2));
        }

        [Fact]
        public void InteriorCellsDrainEastAndAccumulateAlongTheRow()
        {
            var dtm = Valley();

            var direction = GridDataHandler.CalculateDrainageDirection(dtm);
            var accumulation = GridDataHandler.CalculateFlowAccumulation(direction);

            for (int j = 1; j <= 3; j++)
                Assert.Equal(GridDataHandler.E_, direction.Values[2, j]);
            Assert.Equal(0, accumulation.Values[2, 1]);
            Assert.Equal(2, accumulation.Values[2, 3]);
            Assert.Equal(3, accumulation.Values[2, 4]);
        }

        [Fact]
        public void PitCountsOnlyTheCellsDrainingIntoIt()
        {
            var dtm = TestFiles.MakeGridData(TestFiles.MakeGrid(5, 5), (i, j) => i == 2 && j == 2 ? 90 : 100);

            var accumulation = GridDataHandler.CalculateFlowAccumulation(GridDataHandler.CalculateDrainageDirection(dtm));

            Assert.Equal(8, accumulation.Values[2, 2]);
        }

        [Theory]
        [InlineData(97)]
        [InlineData(95.05)] // the path cell lies below the rise that minSlope asks of other cells
        public void PitIsFoundAndLoweringDrainsIt(double pathCell)
        {
            var dtm = Valley();
            dtm.Values[2, 2] = 95;
            dtm.Values[2, 3] = pathCell;
            var direction = GridDataHandler.CalculateDrainageDirection(dtm);
            Assert.Equal(GridDataHandler.NODRAINAGE_, direction.Values[2, 2]);

            var depression = GridDataHandler.FindDepressions(dtm, direction).Single();
            Assert.Equal(2, depression.CenterPoint.I);
            Assert.Equal(2, depression.CenterPoint.J);

            GridDataHandler.LowerDepression(dtm, direction, depression, 0.01);
            dtm.ResetDerivateProperties();
            var after = GridDataHandler.CalculateDrainageDirection(dtm);
            Assert.DoesNotContain(after.MappedGridDataPoints, p => p.Value == GridDataHandler.NODRAINAGE_);
        }

        [Fact]
        public void RaiseLiftsPitTowardsExitAndRim()
        {
            var dtm = Valley();
            dtm.Values[2, 2] = 95;
            var direction = GridDataHandler.CalculateDrainageDirection(dtm);
            var depression = GridDataHandler.FindDepressions(dtm, direction).Single();
            // (2,3) drains back into the pit, so it joins it; the exit is (2,4) at 96.
            Assert.Equal(2, depression.NumberPoints);
            Assert.Equal(4, depression.ExitPoint.J);

            GridDataHandler.RaiseDepression(dtm, depression, 0.01);

            // (2,2) lies 20 m from the exit (96) and sqrt(500) m from the lowest rim cell (96.1).
            double d = Math.Sqrt(500);
            Assert.Equal((20 * 96.1 + d * 96) / (20 + d), dtm.Values[2, 2], 9);
            // (2,3) already stands above that surface and rises by minSlope times 10 m.
            Assert.Equal(97.1, dtm.Values[2, 3], 9);
        }

        [Fact]
        public void SoilDepthFollowsSlope()
        {
            var dtm = Valley();
            dtm.Mapping[0, 0] = false;

            var slope = GridDataHandler.BuildCellSlopeFromDTM(dtm);
            var depth = GridDataHandler.BuildSoilDepthFromSlope(slope, 1, 3, 0.5);
            var bottom = GridDataHandler.BuildBottomFromTopAndDepth(dtm, depth);

            // (2,2) against its 8 neighbours: 1 m over 10 m east and west, 0.1 m over 10 m north
            // and south, 1.1 m or 0.9 m over 14.14 m on the diagonals.
            Assert.Equal((0.22 + 4 / Math.Sqrt(200)) / 8, slope.Values[2, 2], 9);
            Assert.Equal(7, GridDataHandler.GetSurroundingPoint(dtm, 1, 1).Count);
            Assert.Equal(Math.Round(3 - slope.Values[2, 2] / 0.5 * 2, 2), depth.Values[2, 2], 9);
            Assert.Equal(dtm.Values[2, 2] - depth.Values[2, 2], bottom.Values[2, 2], 9);
            Assert.Equal(GridDataHandler.RiverNodeElev, depth.Values[0, 0]);
        }
        [Fact]
        public void CellAreas()
        {
            var dtm = Valley();
            dtm.Mapping[1, 1] = false;

            var planar = GridDataHandler.GetCellArea(dtm);
            var mohid = GridDataHandler.GetCellAreaMOHID(dtm);

            Assert.Equal(100, planar.Values[4, 4], 9);
            Assert.Equal(100, mohid.Values[4, 4], 9);
            Assert.Equal(0, mohid.Values[1, 1]);

            // 0.01 degree cells at the equator are about 1.1 km on each side.
            var geographic = TestFiles.MakeGridData(Grid.BuildConstantGrid(0.5, 0, 0, 0.01, 0.01, 2, 2, 4, null), (i, j) => 1);
            Assert.InRange(GridDataHandler.GetCellArea(geographic).Values[0, 0], 1.2e6, 1.25e6);
        }
    }
}
