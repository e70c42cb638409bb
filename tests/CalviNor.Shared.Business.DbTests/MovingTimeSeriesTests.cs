/*
 * Exercises how moving time series reach the database for a monitoring station. xUnit builds a new
 * instance for each test, so the constructor resets the database and stores Alpha before every
 * test. StoredValues reads a series back in a fresh scope by parameter name and date, ordered by
 * time. The tests cover merging a read station into a stored one, replacing overlapping values,
 * importing the same campaign twice, and passing a station that was never saved.
 */
using System;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    /// <summary>Station Alpha with a moving flow series of day 1: values 1, 2, 3 at 00:00, 01:00, 02:00.</summary>
    public class MovingTimeSeriesTests
    {
        /// <summary>
        /// Day of the seeded series; the other dates in these tests are offsets from it.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2020, 1, 1);
        private readonly IBDManagerBaseClass db;
        /// <summary>
        /// The saved parameter and station are kept so that tests can reuse flow and look Alpha up
        /// by its ID.
        /// </summary>
        private readonly Parameter flow;
        private readonly MonitoringStation alpha;

        public MovingTimeSeriesTests()
        {
            db = TestDatabase.Reset("sharedbusiness");
            flow = new Parameter("flow", "Caudal", "m3/s");
            alpha = new MonitoringStation("Alpha", MonitoringStation.MonitoringStationTypes.Hydrological);
            // This seeded series is the baseline that most checks compare against.
            alpha.AddMovingTimeSeries(Moving(flow, Day1, 1, 2, 3));
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                scope.Save(flow);
                scope.Save(alpha);
                scope.CommitAndClose();
            }
        }

        /// <summary>A moving series of the given date with one value an hour from that date.</summary>
        private static MovingTimeSeries Moving(Parameter parameter, DateTime date, params double[] values)
        {
            var series = new MovingTimeSeries(null, parameter, date);
            for (int i = 0; i < values.Length; i++)
                series.AddSeriesValue(new MovingTimeSeriesValue(date.AddHours(i), values[i]));
            return series;
        }

        private double[] StoredValues(string parameter, DateTime date)
        {
            // Each read opens its own scope, so values come from the database and not from objects
            // the test holds; Single fails if a parameter and date pair is stored twice or not at
            // all.
            using (ISessionScope scope = db.NewISessionScope(false))
                return new SharedDAL(scope).MonitoringStation.GetByID(alpha.ID).MovingTimeSeries
                    .Single(m => m.Parameter.Name == parameter && m.Date == date)
                    .Values.OrderBy(v => v.DateTime).Select(v => v.Value).ToArray();
        }

        [Fact]
        public void OnlySeriesOfANewParameterAndDateAreMerged()
        {
            var read = new MonitoringStation("Alpha");
            // read has a flow series for Day1, which Alpha already holds, and one for the next
            // day, which Alpha lacks.
            read.AddMovingTimeSeries(Moving(flow, Day1, 9));
            read.AddMovingTimeSeries(Moving(flow, Day1.AddDays(1), 7, 8));
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                MonitoringStation stored = new SharedDAL(scope).MonitoringStation.GetByID(alpha.ID);
                // The handler returns 1: only the next-day series is added, and the Day1 series
                // holding 9 is ignored rather than merged, as the unchanged 1, 2, 3 shows.
                Assert.Equal(1, MovingTimeSeriesHandler.InsertMovingTimeSeriesInDataBase(stored, read));
                // The additions are persisted here by SaveOrUpdate and the commit, within the same
                // scope.
                scope.SaveOrUpdate(stored);
                scope.CommitAndClose();
            }
            Assert.Equal(new[] { 1.0, 2, 3 }, StoredValues("flow", Day1));
            Assert.Equal(new[] { 7.0, 8 }, StoredValues("flow", Day1.AddDays(1)));
        }

        [Fact]
        public void BestMovingSeriesReplacesTheOverlapOrStartsANewSeries()
        {
            // No CommitAndClose is called; the later reads expect the handler to write through the
            // scope by itself.
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // A fresh Parameter named flow is passed, yet the values land in the stored flow
                // series of Day1, so matching goes by name and not by instance.
                var update = Moving(new Parameter("flow"), Day1, 0, 20, 30, 40);
                // Dropping the hour-0 value leaves 20, 30, 40 at hours 1 to 3: hours 1 and 2
                // replace 2 and 3, hour 3 extends the series, and the stored 1 at hour 0 stays,
                // giving 1, 20, 30, 40.
                update.RemoveSeriesValues(update.Values[0]);
                MovingTimeSeriesHandler.BestMovingTimeSeriesToDataBase(scope, alpha, update);
                // Alpha has no temperature series for that day, so a new one is started.
                MovingTimeSeriesHandler.BestMovingTimeSeriesToDataBase(scope, alpha, Moving(new Parameter("temperature"), Day1.AddDays(1), 15));
            }
            Assert.Equal(new[] { 1.0, 20, 30, 40 }, StoredValues("flow", Day1));
            Assert.Equal(new[] { 15.0 }, StoredValues("temperature", Day1.AddDays(1)));
        }

        [Fact]
        public void CampaignImportedTwiceKeepsOneSeriesOfItsDate()
        {
            // The same campaign is imported in two separate scopes, and the check expects one
            // series with two values, not two series or four values.
            DateTime campaign = Day1.AddDays(3);
            for (int run = 1; run <= 2; run++)
                using (ISessionScope scope = db.NewISessionScope(true))
                {
                    // Dated at midnight, measured from 06:00.
                    var series = new MovingTimeSeries(null, new Parameter("temperature"), campaign);
                    series.AddSeriesValue(new MovingTimeSeriesValue(campaign.AddHours(6), 14));
                    series.AddSeriesValue(new MovingTimeSeriesValue(campaign.AddHours(7), 15));
                    MovingTimeSeriesHandler.BestMovingTimeSeriesToDataBase(scope, alpha, series);
                }
            Assert.Equal(new[] { 14.0, 15 }, StoredValues("temperature", campaign));
        }

        [Fact]
        public void UnsavedStationIsRefusedByItsCheck()
        {
            // Gamma was never saved; the call is expected to return without throwing and to leave
            // Alpha's flow series at 1, 2, 3.
            using (ISessionScope scope = db.NewISessionScope(true))
                MovingTimeSeriesHandler.BestMovingTimeSeriesToDataBase(scope, new MonitoringStation("Gamma"), Moving(flow, Day1, 5));
            Assert.Equal(new[] { 1.0, 2, 3 }, StoredValues("flow", Day1));
        }
    }
}
