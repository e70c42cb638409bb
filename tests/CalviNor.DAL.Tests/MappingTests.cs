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
                station.AddTimeSeries(series);
                series.Values.Add(new TimeSeriesValue { Instant = new DateTime(2020, 1, 1), Value = 1.5, TimeSeries = series });
                series.Values.Add(new TimeSeriesValue { Instant = new DateTime(2020, 1, 2), Value = 2.5, TimeSeries = series });
                scope.Save(parameter);
                scope.Save(station);
                scope.CommitAndClose();
                id = series.ID;
            }
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                TimeSeries loaded = new SharedDAL(scope).TimeSeries.GetByID(id);
                Assert.Equal("Flow", loaded.Parameter.Name);
                Assert.Equal("Ponte", loaded.MonitoringStation.Name);
                Assert.Equal(new[] { 1.5, 2.5 }, loaded.Values.OrderBy(v => v.Instant).Select(v => v.Value));
            }
        }
    }
}
