/*
 * Database tests for SharedHandler's readiness and dependency checks. Each test opens a scope on
 * the database returned by TestDatabase.Reset, saves entities and flushes them, then asserts on
 * the strings and booleans the checks return. The first test shows the order of the readiness
 * check: stations are reported missing before parameters, and an empty string means both exist.
 * The second shows that a parameter referenced by either kind of series is reported as used and
 * fails verification, while an unreferenced one passes.
 */
using System;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    public class SharedHandlerTests
    {
        [Fact]
        public void StationsAreAskedForBeforeParameters()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // With nothing saved, the station message comes first, even though no parameter
                // exists either.
                Assert.StartsWith("No Monitoring Stations found.", SharedHandler.CheckForMonitoringStationsAndParameters(scope));
                scope.Save(new MonitoringStation("Alpha"));
                // The flush writes the pending save before the next check runs in the same scope.
                scope.Flush();
                Assert.StartsWith("No Parameter found.", SharedHandler.CheckForMonitoringStationsAndParameters(scope));
                scope.Save(new Parameter("flow"));
                scope.Flush();
                // An empty string, not null, is what the check returns once both kinds exist.
                Assert.Equal(string.Empty, SharedHandler.CheckForMonitoringStationsAndParameters(scope));
            }
        }

        [Fact]
        public void ParameterUsedByASeriesCannotBeRemoved()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            var flow = new Parameter("flow");
            var level = new Parameter("level");
            var rain = new Parameter("rain");
            var alpha = new MonitoringStation("Alpha");
            // flow is tied to the station through an ordinary series, and level through a moving
            // series; rain is tied to nothing and is the control.
            alpha.AddTimeSeries(new TimeSeries(flow, TimeSeries.TimeSeriesTypes.Surface));
            alpha.AddMovingTimeSeries(new MovingTimeSeries(alpha, level, new DateTime(2020, 1, 1)));
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // Parameters are saved before the station whose series refer to them.
                foreach (object entity in new object[] { flow, level, rain, alpha })
                    scope.Save(entity);
                scope.Flush();

                // The station verifies as true even though it owns both series.
                Assert.True(SharedHandler.VerifyMonitoringStationDependencies(scope, alpha));
                Assert.False(SharedHandler.VerifyParameterDependencies(scope, flow));
                Assert.False(SharedHandler.VerifyParameterDependencies(scope, level));
                Assert.True(SharedHandler.VerifyParameterDependencies(scope, rain));
                // The message names which kind of series holds the parameter, so flow and level
                // give different texts.
                Assert.Contains("used by a Time Series", SharedHandler.CheckForParametersIsUsed(scope, flow));
                Assert.Contains("used by a Moving Time Series", SharedHandler.CheckForParametersIsUsed(scope, level));
                Assert.Equal(string.Empty, SharedHandler.CheckForParametersIsUsed(scope, rain));
            }
        }
    }
}
