/*
 * Exercises the minimum nightly flow components and the district meter area. A component's total
 * is the hour-by-hour sum of its domestic, commerce and service, and industry series, and a
 * shorter input series makes the sum throw. The area keeps its boundary as WKT text that parses to
 * a polygon, or to null when the text is malformed.
 */
using System;
using CalviNor.HydraulicStructures.Domain.WaterSupply;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.HydraulicStructures.Tests
{
    public class WaterLossTests
    {
        /// <summary>
        /// Builds an hourly series, one value per argument, starting at 02:00 on a fixed day.
        /// </summary>
        private static TimeSeries Series(params double[] values)
        {
            var ts = new TimeSeries();
            for (int i = 0; i < values.Length; i++)
                ts.AddSeriesValue(new TimeSeriesValue { Instant = new DateTime(2020, 1, 1, 2, 0, 0).AddHours(i), Value = values[i] });
            return ts;
        }

        [Fact]
        public void NightFlowTotalIsTheSumOfItsThreeConsumptions()
        {
            var flow = new MinimumNightlyFlow();
            var billed = flow.BilledMetered;
            // TotalConsumption is seeded with two values, one per hour, and the sums are read back
            // from those positions.
            billed.TotalConsumption = Series(0, 0);
            billed.DomesticConsumptions = Series(2, 4);
            billed.CommerceAndServiceConsumptions = Series(1, 1.5);
            billed.IndustryConsumptions = Series(0.5, 0);

            billed.CalculateTotal();

            // Hour 0 gives 2 + 1 + 0.5 = 3.5; hour 1 gives 4 + 1.5 + 0 = 5.5.
            Assert.Equal(3.5, billed.TotalConsumption.Values[0].Value, 9);
            Assert.Equal(5.5, billed.TotalConsumption.Values[1].Value, 9);
        }

        [Fact]
        public void NightFlowTotalThrowsWhenAConsumptionIsShorter()
        {
            var c = new MinimumNightlyFlowComponent { TotalConsumption = Series(0, 0), DomesticConsumptions = Series(1), CommerceAndServiceConsumptions = Series(1, 1), IndustryConsumptions = Series(1, 1) };
            // Domestic holds one value against two in the total, so the second hour has no
            // domestic value and ArgumentOutOfRangeException is expected.
            Assert.Throws<ArgumentOutOfRangeException>(() => c.CalculateTotal());
        }

        [Fact]
        public void DistrictMeterAreaKeepsItsBoundaryAsWkt()
        {
            var dma = new DistrictMeterArea { Name = "ZMC 1" };
            // Defaults: the night window runs from hour 2 to hour 3, system input volume is a
            // constant-value source, and the WKT starts empty.
            Assert.Equal(2, dma.StartMinimumNighlyFlowHour);
            Assert.Equal(3, dma.EndMinimumNighlyFlowHour);
            Assert.Equal(TimeSeriesProviderInfo.DataSourceTypes.ConstantValue, dma.SystemInputVolume.DataSourceType);
            Assert.Equal("", dma.GeometryWkt);

            dma.GeometryWkt = "POLYGON ((0 0, 100 0, 100 50, 0 50, 0 0))";
            // The 100 by 50 rectangle gives area 5000, and the WKT reads back unchanged.
            Assert.Equal(5000, dma.Boundary.Area, 9);
            Assert.Equal("POLYGON ((0 0, 100 0, 100 50, 0 50, 0 0))", dma.GeometryWkt);

            // Truncated WKT leaves Boundary null rather than throwing from the setter.
            dma.GeometryWkt = "POLYGON ((0 0, 1 0";
            Assert.Null(dma.Boundary);
        }
    }
}
