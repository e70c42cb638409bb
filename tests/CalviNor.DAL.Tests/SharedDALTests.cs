/*
 * Checks each query and delete of the SharedDAL data access objects against a real database. xUnit
 * builds a new instance of this class for every test method, so the constructor runs each time: it
 * calls Database.Reset and saves one fixed data set through a committed session scope. Each test
 * then opens its own scope, takes one data access object from a new SharedDAL on that scope, and
 * compares results by ID or by value. Tests that only read open their scope with false; tests that
 * write open it with true, and only TimeSeriesDeletes and the scenario test commit. The Database
 * collection keeps these tests from running in parallel with other tests in that collection.
 */
using System;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.DAL.Tests
{
    /// <summary>
    /// One data set: Flow measured at Alpha (values on days 1, 2, 3) and modelled there (domain
    /// "Tejo", day 2), Level measured at Beta (day 5), an empty station Gamma, and a moving series
    /// of Flow at Alpha (day 1, two values).
    /// </summary>
    [Collection("Database")]
    public class SharedDALTests
    {
        /// <summary>
        /// Every instant in the data set is an offset from this midnight: a series value for day n
        /// sits at Day1 plus n − 1 days, so day 5 is Day1 plus four days.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2020, 1, 1);
        /// <summary>
        /// Fresh for each test, because the constructor calls Database.Reset before it builds the
        /// data set.
        /// </summary>
        private readonly IBDManagerBaseClass manager;
        private readonly Parameter flow, level;
        private readonly MonitoringStation alpha, beta, gamma;
        /// <summary>
        /// Only measured has type Surface, while modelled and betaLevel keep the NotDefine that
        /// Series gives them. Only modelled has a model domain, and that is what the measured and
        /// modelled queries split on.
        /// </summary>
        private readonly TimeSeries measured, modelled, betaLevel;
        /// <summary>
        /// Starts at Day1 and holds 10 at midnight and 11 twelve hours later.
        /// </summary>
        private readonly MovingTimeSeries moving;

        /// <summary>
        /// Runs before every test, so each test sees the same rows whatever an earlier test deleted
        /// or saved.
        /// </summary>
        public SharedDALTests()
        {
            manager = Database.Reset();
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                flow = new Parameter { Name = "Flow", DisplayName = "Caudal" };
                level = new Parameter { Name = "Level", DisplayName = "Altura" };
                alpha = new MonitoringStation("Alpha", MonitoringStation.MonitoringStationTypes.Hydrological);
                beta = new MonitoringStation("Beta", MonitoringStation.MonitoringStationTypes.Meteorological);
                gamma = new MonitoringStation("Gamma", MonitoringStation.MonitoringStationTypes.Hydrological);
                // Values 1, 2 and 3 on days 1 to 3, with no model domain.
                measured = Series(alpha, flow, null, 1, 2, 3);
                // Set after Series, which always creates NotDefine series; the typed lookups below
                // rely on measured being the single Surface series.
                measured.TimeSeriesType = TimeSeries.TimeSeriesTypes.Surface;
                // The domain "Tejo" makes this the only modelled series. Its one value, 2 on day
                // 2, shares an instant with measured's day-2 value, so several range checks count
                // that instant twice.
                modelled = Series(alpha, flow, "Tejo", 2);
                betaLevel = Series(beta, level, null, 5);
                moving = new MovingTimeSeries(alpha, flow, Day1);
                alpha.AddMovingTimeSeries(moving);
                moving.AddSeriesValue(new MovingTimeSeriesValue(Day1, 10));
                moving.AddSeriesValue(new MovingTimeSeriesValue(Day1.AddHours(12), 11));
                // Only parameters and stations are passed to Save. The series, their values and
                // the moving series are reachable only from the stations they were added to, yet
                // the tests find them in the database afterwards.
                foreach (object entity in new object[] { flow, level, alpha, beta, gamma })
                    scope.Save(entity);
                // Commits so that each test's own scope can read these rows.
                scope.CommitAndClose();
            }
        }

        /// <summary>
        /// Creates a NotDefine series for the parameter and domain, attaches it to the station, and
        /// adds one value per listed day whose Value is the day number. For example, days 1, 2 and
        /// 3 give values 1, 2 and 3 at Day1, Day1 + 1 and Day1 + 2 days. A null domain leaves the
        /// series measured.
        /// </summary>
        private static TimeSeries Series(MonitoringStation station, Parameter parameter, string domain, params int[] days)
        {
            TimeSeries series = new TimeSeries(parameter, TimeSeries.TimeSeriesTypes.NotDefine) { ModelDomainName = domain };
            station.AddTimeSeries(series);
            foreach (int day in days)
                series.AddSeriesValue(new TimeSeriesValue { Instant = Day1.AddDays(day - 1), Value = day });
            return series;
        }

        /// <summary>
        /// Sorting the IDs lets two sets of series be compared without depending on the order a
        /// query returns them in.
        /// </summary>
        private static long[] Ids(System.Collections.Generic.IEnumerable<TimeSeries> series)
        {
            return series.Select(s => s.ID).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void MonitoringStations()
        {
            // A transaction: the bulk delete of a class with joined subclasses goes through a
            // temporary table that PostgreSQL drops at commit.
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                IMonitoringStationDAL dal = new SharedDAL(scope).MonitoringStation;
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, dal.GetSortByName().Select(s => s.Name));
                Assert.Equal(beta.ID, dal.GetByNameAndType("Beta", MonitoringStation.MonitoringStationTypes.Meteorological).ID);
                // The lookup matches name and type together, so a right name with the wrong type
                // finds nothing.
                Assert.Null(dal.GetByNameAndType("Beta", MonitoringStation.MonitoringStationTypes.Hydrological));
                // Alpha and Gamma are hydrological; Beta is meteorological.
                Assert.Equal(2, dal.GetByType(MonitoringStation.MonitoringStationTypes.Hydrological).Count);
                // Alpha carries two Flow series, measured and modelled, yet it comes back once.
                Assert.Equal(alpha.ID, dal.GetByTimeSeriesParameter(flow).Single().ID);
                Assert.Equal(alpha.ID, dal.GetByTimeSeriesParameterSortByName(flow).Single().ID);
                Assert.Equal(alpha.ID, dal.GetByMovingTimeSeriesParameter(flow).Single().ID);
                // No moving series of Level exists, and the result is an empty collection rather
                // than null.
                Assert.Empty(dal.GetByMovingTimeSeriesParameter(level));
                // DeleteByID returns the number of stations deleted, here one for Gamma.
                Assert.Equal(1, dal.DeleteByID(gamma.ID));
                Assert.Null(dal.GetByNameAndType("Gamma", MonitoringStation.MonitoringStationTypes.Hydrological));
            }
        }

        [Fact]
        public void Parameters()
        {
            // Opened with false, as this test only reads.
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                IParameterDAL dal = new SharedDAL(scope).Parameter;
                Assert.Equal(level.ID, dal.GetByName("Level").ID);
                Assert.Equal(flow.ID, dal.GetByDisplayName("Caudal").ID);
                // Display names sort Altura before Caudal, the reverse of the Flow, Level order of
                // the names. These assertions therefore show that GetSorted orders by display
                // name.
                Assert.Equal(new[] { "Altura", "Caudal" }, dal.GetSorted().Select(p => p.DisplayName));
                Assert.Equal(new[] { "Altura", "Caudal" }, dal.GetSortByDisplayName().Select(p => p.DisplayName));
                Assert.Equal(new[] { "Flow", "Level" }, dal.GetSortByName().Select(p => p.Name));
            }
        }

        [Fact]
        public void TimeSeriesQueries()
        {
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                ITimeSeriesDAL dal = new SharedDAL(scope).TimeSeries;
                Assert.Equal(Ids(new[] { measured, modelled }), Ids(dal.GetByParameter(flow)));
                // The overload that takes a type keeps only Surface series. So the day 1 to day 6
                // range yields measured alone, though modelled also has a value in it.
                Assert.Equal(measured.ID, dal.GetByParameterMonitoringStationAndDate(flow, alpha, TimeSeries.TimeSeriesTypes.Surface, Day1, Day1.AddDays(5)).Single().ID);
                // A range that starts and ends on day 2 still returns both series, each of which
                // holds a value at that exact instant.
                Assert.Equal(Ids(new[] { measured, modelled }), Ids(dal.GetByParameterMonitoringStationAndDate(flow, alpha, Day1.AddDays(1), Day1.AddDays(1))));
                // Beta holds only a Level series.
                Assert.Empty(dal.GetByParameterMonitoringStationAndDate(flow, beta, Day1, Day1.AddDays(5)));
                Assert.Equal(measured.ID, dal.GetByParameterMonitoringStationAndType(flow, alpha, TimeSeries.TimeSeriesTypes.Surface).ID);
                // Matches the parameter by its display name Caudal, not by its name Flow.
                Assert.Equal(measured.ID, dal.GetByParameterNameMonitoringStationNameAndType("Caudal", "Alpha", TimeSeries.TimeSeriesTypes.Surface).ID);
                Assert.Equal(modelled.ID, dal.GetByParameterAndModelDomain(flow, "Tejo").Single().ID);
                Assert.Equal(modelled.ID, dal.GetByMonitoringStationAndModelDomain(alpha, "Tejo").Single().ID);
                // Series without a model domain count as measured: measured at Alpha and betaLevel
                // at Beta.
                Assert.Equal(Ids(new[] { measured, betaLevel }), Ids(dal.GetMeasured()));
                Assert.Equal(measured.ID, dal.GetMeasuredByParameter(flow).Single().ID);
                Assert.Equal(modelled.ID, dal.GetModelled().Single().ID);
                Assert.Equal(modelled.ID, dal.GetModelledByParameterAndModelDomain(flow, "Tejo").Single().ID);
                Assert.Equal(modelled.ID, dal.GetModelledByModelDomain("Tejo").Single().ID);
                // The one distinct domain; measured and betaLevel, whose domain is null, add no
                // entry.
                Assert.Equal(new[] { "Tejo" }, dal.GetModelDomainNames());
                // Sorted by station name because the query's own order is not asserted; there are
                // three series in all, two of them at Alpha.
                Assert.Equal(new[] { "Alpha", "Alpha", "Beta" }, dal.GetAllWithStationName().Select(t => t.MonitoringStation.Name).OrderBy(n => n));
                Assert.Equal(Ids(new[] { measured, modelled }), Ids(dal.GetByMonitoringStation(alpha)));
            }
        }

        [Fact]
        public void StationQueries_KeepToTheStationItself()
        {
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                // Names are unique only with the type: a meteorological Alpha is another station,
                // with a Flow series on day 2 and moving values before and after Alpha's.
                MonitoringStation namesake = new MonitoringStation("Alpha", MonitoringStation.MonitoringStationTypes.Meteorological);
                // Surface like measured, so a query that matched stations by name alone would
                // return both.
                Series(namesake, flow, null, 2).TimeSeriesType = TimeSeries.TimeSeriesTypes.Surface;
                MovingTimeSeries other = new MovingTimeSeries(namesake, flow, Day1);
                namesake.AddMovingTimeSeries(other);
                // These values fall one day before and one day after Alpha's two values. A lookup
                // that mixed in this station would get 2.0 as the latest value and 1.0 as the
                // earliest.
                other.AddSeriesValue(new MovingTimeSeriesValue(Day1.AddDays(-1), 1));
                other.AddSeriesValue(new MovingTimeSeriesValue(Day1.AddDays(1), 2));
                // Saved in the open scope and never committed.
                scope.Save(namesake);
                SharedDAL dal = new SharedDAL(scope);

                // Still only measured: the namesake's day-2 Surface series is left out.
                Assert.Equal(measured.ID, dal.TimeSeries.GetByParameterMonitoringStationAndDate(flow, alpha, TimeSeries.TimeSeriesTypes.Surface, Day1, Day1.AddDays(5)).Single().ID);
                // Still two series; matching by name would add a third.
                Assert.Equal(Ids(new[] { measured, modelled }), Ids(dal.TimeSeries.GetByParameterMonitoringStationAndDate(flow, alpha, Day1.AddDays(1), Day1.AddDays(1))));
                Assert.Equal(11.0, dal.MovingTimeSeriesValue.GetMaxDate(alpha).Value);
                Assert.Equal(10.0, dal.MovingTimeSeriesValue.GetMinDate(alpha).Value);
            }
        }

        [Fact]
        public void TimeSeriesDeletes()
        {
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                SharedDAL dal = new SharedDAL(scope);
                // Each series' values are deleted before the series itself, here for Beta's
                // station-wide delete and below for modelled.
                dal.TimeSeriesValue.DeleteByMonitoringStation(beta);
                // Returns the number of series deleted: Beta's one Level series.
                Assert.Equal(1, dal.TimeSeries.DeleteByMonitoringStation(beta));
                dal.TimeSeriesValue.DeleteByTimeSeries(modelled);
                Assert.Equal(1, dal.TimeSeries.DeleteByID(modelled.ID));
                scope.CommitAndClose();
            }
            // A fresh read-only scope after the commit, in which measured must be the only series
            // left.
            using (ISessionScope scope = manager.NewISessionScope(false))
                Assert.Equal(new[] { measured.ID }, Ids(new SharedDAL(scope).TimeSeries.GetAll()));
        }

        [Fact]
        public void TimeSeriesValueQueries()
        {
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                ITimeSeriesValueDAL dal = new SharedDAL(scope).TimeSeriesValue;
                // Both range ends are inclusive: day 2 to day 3 returns the values 2 and 3.
                Assert.Equal(new[] { 2.0, 3.0 }, dal.GetByStartDateAndEndDate(measured, Day1.AddDays(1), Day1.AddDays(2)).Select(v => v.Value));
                // By station and parameter IDs over days 1 and 2: measured gives 1 and 2, and
                // modelled gives its 2 on day 2.
                Assert.Equal(new[] { 1.0, 2.0, 2.0 }, dal.GetByStartDateAndEndDate(alpha.ID, flow.ID, Day1, Day1.AddDays(1)).Select(v => v.Value));
                // Day1 plus 36 hours lies midway between day 2 and day 3. true picks the nearest
                // earlier value (2) and false the next later one (3).
                Assert.Equal(2.0, dal.GetTimeSeriesValue(measured, Day1.AddHours(36), true).Value);
                Assert.Equal(3.0, dal.GetTimeSeriesValue(measured, Day1.AddHours(36), false).Value);
                // Day1 plus three days is past measured's last value, so asking for a later one
                // gives null.
                Assert.Null(dal.GetTimeSeriesValue(measured, Day1.AddDays(3), false));
                Assert.Equal(3.0, dal.GetTimeSeriesValueByTimeSeriesAndDate(measured, Day1.AddDays(2)).Value);
                Assert.Equal(new[] { 1.0, 2.0, 3.0 }, dal.GetByTimeSeries(measured).Select(v => v.Value));
                // The latest instant among all time series values is Beta's day 5, value 5.
                Assert.Equal(5.0, dal.GetMaxDate().Value);
                // The earliest is measured's 1 at Day1; the moving value 10 at that same instant
                // is not among these values.
                Assert.Equal(1.0, dal.GetMinDate().Value);
                // Three measured values plus modelled's one.
                Assert.Equal(4, dal.GetByParameter(flow).Count);
                // Both Flow series at day 2.
                Assert.Equal(new[] { 2.0, 2.0 }, dal.GetByParameterStartEndDate(flow, Day1.AddDays(1), Day1.AddDays(1)).Select(v => v.Value));
                // Day1 to Day1 catches only measured's first value, since modelled starts at day
                // 2.
                Assert.Equal(new[] { 1.0 }, dal.GetByMonitoringStationStartDateAndEndDate(alpha, Day1, Day1).Select(v => v.Value));
                Assert.Equal(new[] { 5.0 }, dal.GetByMonitoringStation(beta).Select(v => v.Value));
                // Days 3 to 10 hold measured's 3 and Beta's 5.
                Assert.Equal(new[] { 3.0, 5.0 }, dal.GetByStartDateAndEndDate(Day1.AddDays(2), Day1.AddDays(9)).Select(v => v.Value));
                Assert.Equal(1, dal.CountByModelDomain("Tejo"));
                // These count values, not series: Alpha has one modelled value and three measured
                // ones.
                Assert.Equal(1, dal.CountModelledByMonitoringStations(alpha));
                Assert.Equal(3, dal.CountMeasuredByMonitoringStations(alpha));
            }
        }

        [Fact]
        public void TimeSeriesValueDeletes()
        {
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                ITimeSeriesValueDAL dal = new SharedDAL(scope).TimeSeriesValue;
                // Before is strict: deleting measured's values before day 2 removes only the day-1
                // value, and the day-2 value stays.
                Assert.Equal(1, dal.DeleteByTimeSeriesBeforeInstant(measured, Day1.AddDays(1)));
                // Beta's single value.
                Assert.Equal(1, dal.DeleteByMonitoringStation(beta));
                // Now removes measured's and modelled's day-2 values.
                Assert.Equal(2, dal.DeleteBeforeInstant(Day1.AddDays(2)));
                // Only measured's day-3 value remains.
                Assert.Equal(1, dal.DeleteByTimeSeries(measured));
                Assert.Empty(dal.GetAll());
            }
        }

        [Fact]
        public void MovingTimeSeriesAndValues()
        {
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                SharedDAL dal = new SharedDAL(scope);
                Assert.Equal(moving.ID, dal.MovingTimeSeries.GetByParameter(flow).Single().ID);
                Assert.Equal(moving.ID, dal.MovingTimeSeries.GetByMonitoringStation(alpha).Single().ID);
                Assert.Equal(moving.ID, dal.MovingTimeSeries.GetByMonitoringStationAndParameter(alpha, flow).ID);
                // The date passed is the series' start, Day1.
                Assert.Equal(moving.ID, dal.MovingTimeSeries.GetByParameterMonitoringStationAndDate(flow, alpha, Day1).Single().ID);
                Assert.Equal(flow.ID, dal.MovingTimeSeries.GetParameters().Single().ID);

                IMovingTimeSeriesValueDAL values = dal.MovingTimeSeriesValue;
                // Both values fall between Day1 and Day1 plus one day.
                Assert.Equal(new[] { 10.0, 11.0 }, values.GetByStartDateAndEndDate(moving, Day1, Day1.AddDays(1)).Select(v => v.Value));
                // Six hours lies between the two values: true gives the earlier 10, false the
                // later 11.
                Assert.Equal(10.0, values.GetMovingTimeSeriesValue(moving, Day1.AddHours(6), true).Value);
                Assert.Equal(11.0, values.GetMovingTimeSeriesValue(moving, Day1.AddHours(6), false).Value);
                Assert.Equal(new[] { 10.0, 11.0 }, values.GetByMovingTimeSeries(moving).Select(v => v.Value));
                Assert.Equal(11.0, values.GetMaxDate(alpha).Value);
                Assert.Equal(10.0, values.GetMinDate(alpha).Value);
                // Only the midnight value lies before six hours.
                Assert.Equal(1, values.DeleteBeforeInstant(Day1.AddHours(6)));
                // The 12:00 value is the last one left at Alpha.
                Assert.Equal(1, values.DeleteByMonitoringStation(alpha));
                Assert.Equal(0, values.DeleteByMovingTimeSeries(moving));
                // The series starts exactly at Day1 and before is strict, so nothing goes here;
                // with a cut-off one day later it does.
                Assert.Equal(0, dal.MovingTimeSeries.DeleteBeforeInstant(Day1));
                Assert.Equal(1, dal.MovingTimeSeries.DeleteBeforeInstant(Day1.AddDays(1)));
                // The series is already gone, so both later deletes find nothing.
                Assert.Equal(0, dal.MovingTimeSeries.DeleteByMonitoringStation(alpha));
                Assert.Equal(0, dal.MovingTimeSeries.DeleteByID(moving.ID));
            }
        }

        [Fact]
        public void ScenariosUsersEventsFilesPatternsDemosAndServers()
        {
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                scope.Save(new SimulationScenario { Name = "Base" });
                WebUser user = new WebUser { EMail = "ana@example.org" };
                user.AddWebUserLogin(Day1, "web");
                scope.Save(user);
                // Events dated Day1 plus 1, 2 and 3 days, described event 1 to event 3.
                for (int day = 1; day <= 3; day++)
                    scope.Save(new HistoryRecentEvent(Day1.AddDays(day), "event " + day));
                scope.Save(new RecentFile("/tmp/a.grd", FileTypes.None));
                Pattern pattern = new Pattern { Label = "Daily" };
                pattern.AddPatternData(new PatternData { Sequence = 1, Factor = 0.5 });
                scope.Save(pattern);
                scope.Save(new OnlineDemoFile { FileUri = "demo.zip" });
                scope.Save(new ActionServer { Name = "local", RemoteHostURL = "http://127.0.0.1/" });
                // Committed so the read-only scope below reads what was saved.
                scope.CommitAndClose();
            }
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                SharedDAL dal = new SharedDAL(scope);
                Assert.Equal("Base", dal.SimulationScenario.GetByName("Base").Name);
                Assert.Null(dal.SimulationScenario.GetByName("Other"));
                // The login added before Save comes back with the user.
                Assert.Single(dal.WebUser.GetByEmail("ana@example.org").WebUserLogins);
                // The two latest events, newest first.
                Assert.Equal(new[] { "event 3", "event 2" }, dal.HistoryRecentEvent.GetLastRecentEvents(2).Select(e => e.Description));
                Assert.Equal("/tmp/a.grd", dal.RecentFile.GetAll().Single().FullPath);
                // The pattern's data item comes back though only the pattern was passed to Save.
                Assert.Equal(0.5, dal.Pattern.GetAll().Single().DataValues.Single().Factor);
                Assert.Equal("demo.zip", dal.OnlineDemoFile.GetAll().Single().FileUri);
                Assert.Equal("local", dal.ActionServer.GetAll().Single().Name);
            }
        }
    }
}
