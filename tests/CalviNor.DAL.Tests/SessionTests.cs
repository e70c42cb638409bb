/*
 * Exercises ISessionScope against the shared database. It covers commit, rollback and scopes
 * without a transaction, going on after a rollback, named scopes that allow one open instance,
 * proxy and lazy-loading helpers, dirty checks, Refresh and Evict, and the stored database
 * version. Each test starts from Database.Reset and checks what reached the database through
 * ParameterNames, which reads in a scope of its own.
 */
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using NHibernate;
using PT.FrameworkIntegration.DAL;
using Xunit;

namespace CalviNor.DAL.Tests
{
    [Collection("Database")]
    public class SessionTests
    {
        /// <summary>
        /// Opens its own scope, so it sees only what earlier scopes wrote to the database, sorted
        /// by name.
        /// </summary>
        private static string[] ParameterNames(IBDManagerBaseClass manager)
        {
            using (ISessionScope scope = manager.NewISessionScope(false))
                return new SharedDAL(scope).Parameter.GetSortByName().Select(p => p.Name).ToArray();
        }

        [Fact]
        public void CommitKeepsRollbackLeavesNothingAndScopeWithoutTransactionKeeps()
        {
            IBDManagerBaseClass manager = Database.Reset();
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                scope.Save(new Parameter { Name = "A", DisplayName = "A" });
                scope.CommitAndClose();
            }
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                scope.Save(new Parameter { Name = "B", DisplayName = "B" });
                scope.RollbackAndClose();
            }
            using (ISessionScope scope = manager.NewISessionScope())
                scope.Save(new Parameter { Name = "C", DisplayName = "C" });
            using (ISessionScope scope = manager.NewISessionScope(false))
                scope.SaveOrUpdate(new Parameter { Name = "D", DisplayName = "D" });
            // A was committed and B rolled back. C, from the argument-less overload and never
            // committed, is absent, while D, saved in a false scope with no commit, is kept.
            Assert.Equal(new[] { "A", "D" }, ParameterNames(manager));

            // A delete waits for the flush, which a scope without transaction does on Dispose.
            using (ISessionScope scope = manager.NewISessionScope(false))
                scope.Delete(new SharedDAL(scope).Parameter.GetByName("A"));
            // The delete of A only reaches the database once that scope is disposed, leaving D.
            Assert.Equal(new[] { "D" }, ParameterNames(manager));
        }

        [Fact]
        public void ScopeGoesOnAfterRollbackWithoutClose()
        {
            IBDManagerBaseClass manager = Database.Reset();
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                scope.Save(new Parameter { Name = "A", DisplayName = "A" });
                // Discards A but keeps the scope open for further work.
                scope.RollbackWithoutClose();
                // Empties the session of the rolled-back A, which B's later commit could otherwise
                // still flush.
                scope.Clear();
                scope.Save(new Parameter { Name = "B", DisplayName = "B" });
                scope.CommitWithoutClose();
                // C is saved after the last commit and the scope is disposed without another, so
                // only B remains.
                scope.Save(new Parameter { Name = "C", DisplayName = "C" });
            }
            Assert.Equal(new[] { "B" }, ParameterNames(manager));
        }

        [Fact]
        public void NamedScopeIsOpenOnceAtATime()
        {
            IBDManagerBaseClass manager = Database.Reset();
            using (ISessionScope main = manager.NewNamedISessionScope("Main"))
            {
                // While "Main" is open, asking for a second scope of that name throws with
                // SESSION_SCOPE_ALREADY_CREATED.
                DALManagerException e = Assert.Throws<DALManagerException>(() => manager.NewNamedISessionScope("Main", false));
                Assert.Equal(DALManagerException.ExceptionTypes.SESSION_SCOPE_ALREADY_CREATED, e.type);
                main.Save(new Parameter { Name = "A", DisplayName = "A" });
                main.CommitAndClose();
            }
            // Once the first is disposed the name can be opened again, and it sees the one
            // committed row.
            using (ISessionScope again = manager.NewNamedISessionScope("Main", false))
                Assert.Single(new SharedDAL(again).Parameter.GetAll());
        }

        [Fact]
        public void ScopeInitializesProxiesAndRefreshDropsChanges()
        {
            IBDManagerBaseClass manager = Database.Reset();
            // Declared outside the scopes so its generated ID can be used by the reading scope.
            TimeSeries saved = new TimeSeries(new Parameter { Name = "A", DisplayName = "A" }, TimeSeries.TimeSeriesTypes.Surface);
            using (ISessionScope scope = manager.NewISessionScope(true))
            {
                MonitoringStation station = new MonitoringStation("Alpha");
                station.AddTimeSeries(saved);
                saved.AddSeriesValue(new TimeSeriesValue { Instant = new System.DateTime(2020, 1, 1), Value = 1 });
                scope.Save(saved.Parameter);
                scope.Save(station);
                scope.CommitAndClose();
            }
            using (ISessionScope scope = manager.NewISessionScope(false))
            {
                TimeSeries series = scope.Session.Get<TimeSeries>(saved.ID);
                // Get leaves the station as an uninitialized proxy.
                Assert.False(NHibernateUtil.IsInitialized(series.MonitoringStation));
                // IntializeProxyObject (spelled so) returns the loaded MonitoringStation itself,
                // not the proxy.
                Assert.IsType<MonitoringStation>(scope.IntializeProxyObject(series.MonitoringStation));
                scope.InitializeLazyProperties(series);
                Assert.True(NHibernateUtil.IsInitialized(series.Values));
                // The change makes the session dirty; Refresh then reloads the stored row, so
                // ModelDomainName is null again.
                series.ModelDomainName = "changed";
                Assert.True(scope.IsDirty());
                Assert.Null(((TimeSeries)scope.Refresh(series)).ModelDomainName);
                // After Evict the session no longer tracks the series.
                scope.Evict(series);
                Assert.False(scope.Contains(series));
            }
        }

        [Fact]
        public void DatabaseVersionIsTheLastOneWritten()
        {
            IBDManagerBaseClass manager = Database.Reset();
            Assert.True(manager.IsPgSqlServer);
            // A freshly reset database has no version stored.
            Assert.Null(manager.GetDBVersion());
            manager.UpdateDBToVersion("1", "2", "3");
            manager.UpdateDBToVersion("1", "10", "0");
            // 1.10.0 is both the last written and the larger Version (10 > 2), so this line alone
            // does not tell which rule is applied.
            Assert.Equal(new System.Version(1, 10, 0), manager.GetDBVersion());
            Assert.True(manager.ValidateDBVersion("1", "10", "0"));
            // Validation passes only for the current version, not for the earlier 1.2.3.
            Assert.False(manager.ValidateDBVersion("1", "2", "3"));
        }
    }
}
