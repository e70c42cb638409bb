/*
 * Round-trips two object graphs through the mapping. Each test resets the database, saves a graph
 * in a committed scope and reloads it by id in a second scope. The first graph is a station with
 * one time series, its parameter and two values. The second is an And combination of a time-of-day
 * test and a threshold test on a station's series.
 */
using System;
using System.Linq;
using CalviNor.LogicalTests.Domain;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.DAL.Tests
{
    [Collection("Database")]
    public class MappingTests
    {
        [Fact]
        public void TimeSeriesSavesWithValuesStationAndParameter()
        {
            IBDManagerBaseClass manager = Database.Reset();
            long id;
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                SharedDAL dal = new SharedDAL(scope);
                Parameter parameter = new Parameter { Name = "Flow", DisplayName = "Flow (m3/s)", Units = "m3/s" };
                MonitoringStation station = new MonitoringStation { Name = "Ponte", StationType = MonitoringStation.MonitoringStationTypes.Hydrological };
                TimeSeries series = new TimeSeries { Parameter = parameter };
                // The series and its values are never saved directly; the test relies on saving
                // the station to write them, and the reload finds both values.
                station.AddTimeSeries(series);
                // Each value is pointed back at its series, so both sides of the association agree
                // before the save.
                series.Values.Add(new TimeSeriesValue { Instant = new DateTime(2020, 1, 1), Value = 1.5, TimeSeries = series });
                series.Values.Add(new TimeSeriesValue { Instant = new DateTime(2020, 1, 2), Value = 2.5, TimeSeries = series });
                scope.Save(parameter);
                scope.Save(station);
                scope.CommitAndClose();
                // The id is read only after the commit, then used by the fresh scope below.
                id = series.ID;
            }
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                TimeSeries loaded = new SharedDAL(scope).TimeSeries.GetByID(id);
                Assert.Equal("Flow", loaded.Parameter.Name);
                Assert.Equal("Ponte", loaded.MonitoringStation.Name);
                // Sorting by Instant makes the expected order 1.5 then 2.5 independent of how the
                // collection loads.
                Assert.Equal(new[] { 1.5, 2.5 }, loaded.Values.OrderBy(v => v.Instant).Select(v => v.Value));
            }
        }

        [Fact]
        public void LogicalCombinationSavesWithItsTwoTests()
        {
            IBDManagerBaseClass manager = Database.Reset();
            long id;
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                Parameter parameter = new Parameter { Name = "Level", DisplayName = "Level" };
                MonitoringStation station = new MonitoringStation("Dam", MonitoringStation.MonitoringStationTypes.Hydrological);
                TimeSeries series = new TimeSeries(parameter, TimeSeries.TimeSeriesTypes.Surface);
                station.AddTimeSeries(series);
                // The window runs from 22:00 to 06:00 on the next day, crossing midnight; only the
                // start hour is checked after the reload.
                TimeOfDayTest night = new TimeOfDayTest { Name = "night", StartInstant = new DateTime(2000, 1, 1, 22, 0, 0), EndInstant = new DateTime(2000, 1, 2, 6, 0, 0), InsidePeriod = true };
                // The 5.0 threshold and the RefDate-plus-30-minutes value come back as
                // ThresholdValue and Duration in the assertions below.
                LogicalTimeSeriesTest high = new LogicalTimeSeriesTest("high level", 5.0, TimeSpan.FromMinutes(10), TimeSpan.Zero,
                    LogicalTimeSeriesTest.RefDate.AddMinutes(30), LogicalTimeSeriesTest.RelationTypes.Greater_Than) { Name = "high", TimeSeries = series };
                LogicalCombination both = new LogicalCombination { Name = "both", LogicalOperator = LogicalCombination.LogicalOperators.And, LogicalTest1 = night, LogicalTest2 = high };
                // Saved in an order where each object follows the ones it refers to: parameter,
                // the station carrying the series, the two tests, then the combination.
                foreach (object entity in new object[] { parameter, station, night, high, both })
                    scope.Save(entity);
                scope.CommitAndClose();
                id = both.ID;
            }
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                // Loaded through the base type LogicalTest; the cast expects NHibernate to return
                // the concrete LogicalCombination.
                LogicalCombination loaded = (LogicalCombination)scope.Session.Get<LogicalTest>(id);
                Assert.Equal(LogicalCombination.LogicalOperators.And, loaded.LogicalOperator);
                // Assert.IsType needs the exact type, so a proxy subclass in place of the loaded
                // test would fail here.
                TimeOfDayTest night = Assert.IsType<TimeOfDayTest>(loaded.LogicalTest1);
                Assert.Equal(22, night.StartInstant.Hour);
                LogicalTimeSeriesTest high = Assert.IsType<LogicalTimeSeriesTest>(loaded.LogicalTest2);
                Assert.Equal(5.0, high.ThresholdValue);
                Assert.Equal(30, high.Duration.Minute);
                // Walks from the test to its series and on to the station, loading across two
                // associations in the open scope.
                Assert.Equal("Dam", high.TimeSeries.MonitoringStation.Name);
            }
        }
    }
}
