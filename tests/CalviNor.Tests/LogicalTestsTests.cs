/*
 * Checks the readable condition text that each logical test type builds, including how a duration
 * is derived from an offset to the reference date. It also checks how combinations nest their
 * parts in parentheses, and the count of test types.
 */
using System;
using CalviNor.LogicalTests.Domain;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Tests
{
    public class LogicalTestsTests
    {
        [Fact]
        public void FullTestStringOfEachTestType()
        {
            var flow = new TimeSeries(new Parameter("Flow", "Flow"), TimeSeries.TimeSeriesTypes.NotDefine);
            // The duration is the gap between the given instant and RefDate, so RefDate + 30
            // minutes reads as "during 30 minutes".
            var above = new LogicalTimeSeriesTest("high flow", 5, TimeSpan.Zero, TimeSpan.Zero,
                LogicalTimeSeriesTest.RefDate.AddMinutes(30), LogicalTimeSeriesTest.RelationTypes.Greater_Than) { TimeSeries = flow };
            Assert.Equal("Flow > 5 during 30 minutes", above.FullTestString);
            above.RelationType = LogicalTimeSeriesTest.RelationTypes.Less_Than;
            // 25 hours is still shown in minutes, 25 × 60 = 1500, not converted to hours or days.
            above.DurationInMinutes = 25 * 60;
            Assert.Equal("Flow < 5 during 1500 minutes", above.FullTestString);

            var level = new WaterLevelInWaterContainer { WaterLevel = 2.5, WaterContainerName = "Tank", RelationType = WaterLevelInWaterContainer.RelationTypes.Greater_Than };
            // The expected text keeps a double space and formats 2.5 through plain string
            // concatenation, so it follows the current culture.
            Assert.Equal("Nível  > " + 2.5 + " in Tank", level.FullTestString);
            Assert.Equal("cars", new LogicalItemsInAreaTest { Description = "cars" }.FullTestString);
            Assert.Equal("weekend", new DayOfWeekTest { Name = "weekend" }.FullTestString);
            Assert.Equal("night", new TimeOfDayTest { Name = "night" }.FullTestString);
            Assert.Equal("peak", new EnergyTariffTest { Name = "peak" }.FullTestString);
            Assert.Equal(7, LogicalTestTypesHelper.GetAllValues().Count);
        }

        [Fact]
        public void LogicalCombinationJoinsTwoConditions()
        {
            var a = new DayOfWeekTest { Name = "A" };
            var b = new TimeOfDayTest { Name = "B" };
            var and = new LogicalCombination { LogicalTest1 = a, LogicalTest2 = b, LogicalOperator = LogicalCombination.LogicalOperators.And };
            Assert.Equal("(A and B)", and.FullTestString);
            var or = new LogicalCombination { LogicalTest1 = and, LogicalTest2 = b, LogicalOperator = LogicalCombination.LogicalOperators.Or };
            // A nested combination keeps its own parentheses inside the outer pair.
            Assert.Equal("((A and B) or B)", or.FullTestString);
            // A combination without a second test yields an empty string.
            Assert.Equal("", new LogicalCombination { LogicalTest1 = a }.FullTestString);
        }
    }
}
