/*
 * Tests of TimeSeriesHandler reading and writing flow series. xUnit builds a new instance per
 * test, so the constructor resets the database and saves the same fixture before every test.
 * Series builds unsaved series, attached to a station or left detached. StoredValues reloads alpha
 * in a fresh scope and reads back what was actually stored. The write tests pass detached series
 * to BestTimeSeriesToDataBase and compare the stored values, and the read tests call the boundary
 * and area queries directly.
 */
using System;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    /// <summary>
    /// Station Alpha at (0, 0) with measured flow on days 1, 2, 3 (10, 20, 30) and a modelled
    /// flow series of domain "Tejo"; station Beta far away with measured flow.
    /// </summary>
    public class TimeSeriesTests
    {
        /// <summary>
        /// Values fall one a day from here, so three values sit on 1, 2 and 3 January.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2020, 1, 1);
        private readonly IBDManagerBaseClass db;
        private readonly Parameter flow;
        private readonly MonitoringStation alpha, beta;
        /// <summary>
        /// Kept to check boundary interpolation and to match the ID found by the area search.
        /// </summary>
        private readonly TimeSeries measured;

        public TimeSeriesTests()
        {
            db = TestDatabase.Reset("sharedbusiness");
            flow = new Parameter("flow", "Caudal", "m3/s");
            alpha = new MonitoringStation("Alpha", MonitoringStation.MonitoringStationTypes.Hydrological, new Point(0, 0));
            beta = new MonitoringStation("Beta", MonitoringStation.MonitoringStationTypes.Hydrological, new Point(500, 500));
            // Alpha gets a Surface series with no domain (10, 20, 30) and a NotDefine "Tejo"
            // series (11); beta gets a Surface series with one value, 12.
            measured = Series(alpha, null, TimeSeries.TimeSeriesTypes.Surface, Day1, 10, 20, 30);
            Series(alpha, "Tejo", TimeSeries.TimeSeriesTypes.NotDefine, Day1, 11);
            Series(beta, null, TimeSeries.TimeSeriesTypes.Surface, Day1, 12);
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                foreach (object entity in new object[] { flow, alpha, beta })
                    scope.Save(entity);
                // Committing makes the fixture visible to the separate scopes the tests open
                // later.
                scope.CommitAndClose();
            }
        }

        /// <summary>A series with one value a day from start.</summary>
        private TimeSeries Series(MonitoringStation station, string domain, TimeSeries.TimeSeriesTypes type, DateTime start, params double[] values)
        {
            var series = new TimeSeries(flow, type) { ModelDomainName = domain };
            // A null station leaves the series detached, which is how the write tests hand new
            // data to the handler.
            if (station != null)
                station.AddTimeSeries(series);
            for (int i = 0; i < values.Length; i++)
                series.AddSeriesValue(new TimeSeriesValue(start.AddDays(i), values[i]));
            return series;
        }

        /// <summary>
        /// Loads alpha again in its own scope, so the result reflects the database rather than the
        /// in-memory objects. Single throws if the filter matches no series or several.
        /// </summary>
        private double[] StoredValues(Func<TimeSeries, bool> which)
        {
            using (ISessionScope scope = db.NewISessionScope(false))
                return new SharedDAL(scope).MonitoringStation.GetByID(alpha.ID).TimeSeries.Where(which).Single()
                    .Values.OrderBy(v => v.Instant).Select(v => v.Value).ToArray();
        }

        [Fact]
        public void BoundariesAreInterpolatedFromTheNeighboursOutsideTheRange()
        {
            using (ISessionScope scope = db.NewISessionScope(false))
            {
                // From 12 h to 36 h: the start lies halfway between 10 and 20, giving 15; 20 on
                // day 2 lies inside; the end lies halfway between 20 and 30, giving 25.
                var inside = TimeSeriesHandler.GetTimeSeriesWithBoundaries(scope, measured, Day1.AddHours(12), Day1.AddHours(36));
                Assert.Equal(new[] { 15.0, 20, 25 }, inside.Select(v => v.Value));
                Assert.Equal(new[] { Day1.AddHours(12), Day1.AddDays(1), Day1.AddHours(36) }, inside.Select(v => v.Instant));

                // With no stored instant inside 6 h to 18 h, only the two boundaries come back: 10
                // + 0.25 × 10 = 12.5 and 10 + 0.75 × 10 = 17.5.
                var between = TimeSeriesHandler.GetTimeSeriesWithBoundaries(scope, measured, Day1.AddHours(6), Day1.AddHours(18));
                Assert.Equal(new[] { 12.5, 17.5 }, between.Select(v => v.Value));

                // A range that starts at the last stored value, with nothing after it, yields no
                // values.
                Assert.Empty(TimeSeriesHandler.GetTimeSeriesWithBoundaries(scope, measured, Day1.AddDays(3), Day1.AddDays(4)));
            }
        }

        [Fact]
        public void BestSeriesReplacesStoredValuesItOverlaps()
        {
            // The update covers days 2 to 4, so it overlaps the stored days 2 and 3 and adds day
            // 4.
            TimeSeries update = Series(null, null, TimeSeries.TimeSeriesTypes.Surface, Day1.AddDays(1), 200, 300, 400);
            // A fresh Parameter object that only shares the name, yet the write still lands in the
            // stored flow series.
            update.Parameter = new Parameter("flow");
            using (ISessionScope scope = db.NewISessionScope(true))
                TimeSeriesHandler.BestTimeSeriesToDataBase(scope, alpha, update);
            // Day 1 keeps 10, days 2 and 3 are overwritten, and day 4 is appended.
            Assert.Equal(new[] { 10.0, 200, 300, 400 }, StoredValues(ts => ts.ModelDomainName == null));

            // Alpha has no Bottom series, so this one is stored as a new series; Single proves
            // only one Bottom series exists.
            TimeSeries other = Series(null, null, TimeSeries.TimeSeriesTypes.Bottom, Day1, 5);
            using (ISessionScope scope = db.NewISessionScope(true))
                TimeSeriesHandler.BestTimeSeriesToDataBase(scope, alpha, other);
            Assert.Equal(new[] { 5.0 }, StoredValues(ts => ts.TimeSeriesType == TimeSeries.TimeSeriesTypes.Bottom));
        }

        [Fact]
        public void BestSeriesSkipsTheSpinUpAndReplacesEverythingAfterIt()
        {
            // The values sit at 12 h, 36 h and 60 h. A 12 h spin-up drops the first one, and 2 and
            // 3 are stored. The earlier stored 11 at Day1 stays.
            TimeSeries model = Series(null, "Tejo", TimeSeries.TimeSeriesTypes.NotDefine, Day1.AddHours(12), 1, 2, 3);
            using (ISessionScope scope = db.NewISessionScope(true))
                TimeSeriesHandler.BestTimeSeriesToDataBase(scope, alpha, model, TimeSpan.FromHours(12));
            Assert.Equal(new[] { 11.0, 2, 3 }, StoredValues(ts => ts.ModelDomainName == "Tejo"));
        }

        [Fact]
        public void RepeatedBestInsertUpdatesTheSeriesItStoredFirst()
        {
            // Two passes write the same domains; the second pass's values (2) must replace the
            // first's, and Single in StoredValues proves no duplicate series were created.
            for (int run = 1; run <= 2; run++)
            {
                using (ISessionScope scope = db.NewISessionScope(true))
                {
                    TimeSeriesHandler.BestTimeSeriesToDataBase(scope, alpha, Series(null, "Douro", TimeSeries.TimeSeriesTypes.Bottom, Day1, run, run), TimeSpan.Zero);
                    TimeSeriesHandler.BestTimeSeriesToDataBase(scope, alpha, Series(null, "Mondego", TimeSeries.TimeSeriesTypes.Bottom, Day1, run));
                }
            }
            Assert.Equal(new[] { 2.0, 2 }, StoredValues(ts => ts.ModelDomainName == "Douro" && ts.TimeSeriesType == TimeSeries.TimeSeriesTypes.Bottom));
            Assert.Equal(new[] { 2.0 }, StoredValues(ts => ts.ModelDomainName == "Mondego" && ts.TimeSeriesType == TimeSeries.TimeSeriesTypes.Bottom));
        }

        [Fact]
        public void SeriesWithoutParameterIsNotStored()
        {
            TimeSeries update = Series(null, null, TimeSeries.TimeSeriesTypes.Surface, Day1, 99);
            // With the parameter cleared, the write leaves alpha's measured 10, 20, 30 untouched.
            update.Parameter = null;
            using (ISessionScope scope = db.NewISessionScope(true))
                TimeSeriesHandler.BestTimeSeriesToDataBase(scope, alpha, update);
            Assert.Equal(new[] { 10.0, 20, 30 }, StoredValues(ts => ts.ModelDomainName == null));
        }

        [Fact]
        public void UnsavedStationIsRefusedByItsCheck()
        {
            var gamma = new MonitoringStation("Gamma");
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // The "must exist" check refuses it; the handler logs and rolls back, nothing is thrown.
                TimeSeriesHandler.BestTimeSeriesToDataBase(scope, gamma, Series(null, null, TimeSeries.TimeSeriesTypes.Surface, Day1, 1));
                // The overload with a spin-up is refused in the same way.
                TimeSeriesHandler.BestTimeSeriesToDataBase(scope, gamma, Series(null, null, TimeSeries.TimeSeriesTypes.Surface, Day1, 1), TimeSpan.Zero);
            }
            Assert.Equal(new[] { 10.0, 20, 30 }, StoredValues(ts => ts.ModelDomainName == null));
        }

        [Fact]
        public void MeasuredSeriesNearAPointOverlappingTheDates()
        {
            // This window overlaps the measured days 1 to 3. Only alpha's Surface series comes
            // back, not the Tejo series or beta's.
            var found = TimeSeriesHandler.GetMeasuredTimeSeriesForAreaAndDates(3, 4, 5, Day1.AddHours(36), Day1.AddDays(10));
            Assert.Equal(measured.ID, found.Single().ID);
            // A window starting on day 5 is past the last stored value, so nothing overlaps.
            Assert.Empty(TimeSeriesHandler.GetMeasuredTimeSeriesForAreaAndDates(3, 4, 5, Day1.AddDays(5), Day1.AddDays(10)));
            // Restricting to Meteorological stations excludes both Hydrological stations.
            Assert.Empty(TimeSeriesHandler.GetMeasuredTimeSeriesForAreaAndDates(3, 4, 5, null, null,
                new[] { MonitoringStation.MonitoringStationTypes.Meteorological }));
            // These arguments return two of the three saved series.
            Assert.Equal(2, TimeSeriesHandler.GetMeasuredTimeSeriesForAreaAndDates(250, 250, 400).Count);
        }
    }
}
