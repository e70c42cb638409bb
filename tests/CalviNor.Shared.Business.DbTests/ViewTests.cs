/*
 * Tests of the report views and web views over one saved fixture of flow, level and rain. The
 * constructor resets the database, fixes the thread culture and commits the stations with their
 * series. Each report view is configured through properties and then CalculateModel(start, end)
 * fills its formatted strings, which the tests compare. The web view classes list and update
 * entities, and each test reads its changes back through the same view.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using CalviNor.Shared.Business.Views;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.Shared.Business.DbTests
{
    /// <summary>
    /// Flow measured at Alpha (days 1, 2, 3: 10, 30, 20) and at Beta (day 2: 5), flow modelled at
    /// Beta (domain "Tejo", day 1: 7), and a moving level series at Alpha (day 1: 1.5, 2.5).
    /// </summary>
    public class ViewTests
    {
        private static readonly DateTime Day1 = new DateTime(2020, 1, 1);
        private readonly Parameter flow, level, rain;
        private readonly MonitoringStation alpha, beta;
        private readonly TimeSeries alphaFlow;
        private readonly MovingTimeSeries alphaLevel;

        public ViewTests()
        {
            IBDManagerBaseClass db = TestDatabase.Reset("sharedbusiness");
            // Fixes the number and date formats the assertions compare. The moving-series values
            // still show "1,50", so that view's formatting does not follow the thread culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Flow values are reported with one decimal, as in "20.0", which matches the "0.0"
            // passed here.
            flow = new Parameter("flow", "Caudal", "m3/s", true, "0.0");
            level = new Parameter("level", "Altura", "m");
            rain = new Parameter("rain", "Chuva", "mm");
            alpha = new MonitoringStation("Alpha", MonitoringStation.MonitoringStationTypes.Hydrological, new Point(-8.5, 41.25));
            beta = new MonitoringStation("Beta", MonitoringStation.MonitoringStationTypes.Hydrological, new Point(-8.6, 41.3));
            alphaFlow = Series(alpha, null, 10, 30, 20);
            // NaN leaves day 1 out, so beta's measured flow holds only 5 on day 2.
            Series(beta, null, double.NaN, 5);
            Series(beta, "Tejo", 7);
            // Two level values one hour apart from Day1; the second number in each shows up as the
            // view's Depth.
            alphaLevel = new MovingTimeSeries(alpha, level, Day1);
            alphaLevel.AddSeriesValue(new MovingTimeSeriesValue(Day1, 1.5, 2.0));
            alphaLevel.AddSeriesValue(new MovingTimeSeriesValue(Day1.AddHours(1), 2.5, 3.0));
            alpha.AddMovingTimeSeries(alphaLevel);
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                foreach (object entity in new object[] { flow, level, rain, alpha, beta })
                    scope.Save(entity);
                scope.CommitAndClose();
            }
        }

        /// <summary>A flow series with one value a day from day 1; NaN leaves a day out.</summary>
        private TimeSeries Series(MonitoringStation station, string domain, params double[] values)
        {
            var series = new TimeSeries(flow, TimeSeries.TimeSeriesTypes.Surface) { ModelDomainName = domain };
            station.AddTimeSeries(series);
            for (int i = 0; i < values.Length; i++)
                if (!double.IsNaN(values[i]))
                    series.AddSeriesValue(new TimeSeriesValue(Day1.AddDays(i), values[i]));
            return series;
        }

        [Fact]
        public void ReportsOverStoredSeries()
        {
            var minMax = new MinMaxValuesParameterView { ParameterID = flow.ID, MonitoringStationsID = new[] { alpha.ID, beta.ID } };
            // From day 2 to day 3, alpha has 30 then 20, giving min 20 on 3 Jan and max 30 on 2
            // Jan; beta has only 5. The Tejo series, on day 1, does not appear.
            minMax.CalculateModel(Day1.AddDays(1), Day1.AddDays(2));
            Assert.Equal("Caudal (m3/s)", minMax.ParameterAndUnits);
            Assert.Equal(new[] { "Alpha [Surface]", "Beta [Surface]" }, minMax.MinMaxValues.Select(m => m.StationName));
            StationMinMaxView a = minMax.MinMaxValues[0];
            // Instants are written day first, so 03/01/2020 is 3 January, the day of the minimum
            // 20.
            Assert.Equal(new[] { "20.0 (m3/s)", "03/01/2020 00:00:00", "30.0 (m3/s)", "02/01/2020 00:00:00" },
                new[] { a.MinValue, a.MinInstant, a.MaxValue, a.MaxInstant });
            Assert.Equal("5.0 (m3/s)", minMax.MinMaxValues[1].MaxValue);
            // The start instant uses dashes and no seconds, a different format from the min and
            // max instants.
            Assert.Equal("02-01-2020 00:00", minMax.StartInstantFormatted);

            var byParameter = new TimeseriesValuesByParameterView { ParameterID = flow.ID };
            // From day 1 to day 2: alpha 10 and 30, beta 5, and the Tejo series 7. The domain is
            // shown in brackets between the station name and the type.
            byParameter.CalculateModel(Day1, Day1.AddDays(1));
            Assert.Equal(new[] { "Alpha [Surface]", "Alpha [Surface]", "Beta [Surface]", "Beta [Tejo] [Surface]" }, byParameter.MsTsv.Select(v => v.SeriesName));
            Assert.Equal(new[] { "10.0", "30.0", "5.0", "7.0" }, byParameter.MsTsv.Select(v => v.ValueFormatted));

            var byStation = new TimesseriesValuesByMonitoringStationView { MonitoringStationID = beta.ID };
            // Only beta's day 2 value falls in days 2 to 6. The latitude is shown with four
            // decimals.
            byStation.CalculateModel(Day1.AddDays(1), Day1.AddDays(5));
            Assert.Equal("Beta", byStation.MonitoringStation);
            Assert.Equal("41.3000", byStation.Latitude);
            Assert.Equal(new[] { "02-01-2020 00:00" }, byStation.SeriesValues.Select(v => v.InstantFormatted));

            var bySeries = new TimesseriesValuesByTimeSeriesView { TimeSeriesID = alphaFlow.ID };
            // A far-off end returns the day 2 and day 3 values, and the final instant is shown as
            // "Not defined".
            bySeries.CalculateModel(Day1.AddDays(1), new DateTime(2100, 1, 1));
            Assert.Equal(new[] { 30.0, 20 }, bySeries.SeriesValues.Select(v => v.Value));
            Assert.Equal(new[] { "Alpha", "Caudal", "m3/s", "-8.5000", "Not defined" },
                new[] { bySeries.MonitoringStation, bySeries.ParameterName, bySeries.ParameterUnits, bySeries.Longitude, bySeries.FinalInstantFormatted });

            var moving = new MovingTimeSeriesView { MovingTimeSeriesID = alphaLevel.ID };
            // A one-day range from Day1 still returns both level values, at 0 h and 1 h. Values
            // use a comma and two decimals, while depths use a point.
            moving.CalculateModel(Day1, Day1);
            Assert.Equal(new[] { "Alpha", "Altura", "m", "01-01-2020 00:00" }, new[] { moving.MonitoringStation, moving.Parameter, moving.ParameterUnits, moving.FormattedDate });
            Assert.Equal(new[] { "1,50", "2,50" }, moving.MovingTimeSeriesValues.Select(v => v.ValueFormatted));
            Assert.Equal(new[] { "2.00", "3.00" }, moving.MovingTimeSeriesValues.Select(v => v.Depth));
        }

        [Fact]
        public void ReportOfAParameterWithoutUnitsShowsItsNameOnly()
        {
            var wind = new Parameter("wind");
            // The saved wind parameter has no series, so the view finds no station rows.
            using (ISessionScope scope = BDManagerBaseClass.Instance.NewISessionScope(true))
            {
                scope.Save(wind);
                scope.CommitAndClose();
            }
            var minMax = new MinMaxValuesParameterView { ParameterID = wind.ID, MonitoringStationsID = new[] { alpha.ID } };
            minMax.CalculateModel(Day1, Day1.AddDays(2));
            // With no display name or units, only the bare name is shown, unlike the "Caudal
            // (m3/s)" form.
            Assert.Equal("wind", minMax.ParameterAndUnits);
            Assert.Empty(minMax.MinMaxValues);
        }

        [Fact]
        public void WebViewsListAndSave()
        {
            var stations = new MSViewForWeb();
            // Every station and every flow station are returned, ordered by name.
            Assert.Equal(new[] { "Alpha", "Beta" }, stations.GetAll().Select(s => s.Name));
            Assert.Equal(new[] { "Alpha", "Beta" }, stations.GetByParameter(flow.ID).Select(s => s.Name));
            Assert.Equal(new[] { "Alpha" }, stations.GetByParameterForMovingTimeSeries(level.ID).Select(s => s.Name));
            // The rename is made on the in-memory entity and persisted through the view.
            alpha.Name = "Alfa";
            stations.UpdateMonitoringStation(alpha);
            Assert.Equal(new[] { "Alfa", "Beta" }, stations.GetAll().Select(s => s.Name));

            var parameters = new ParameterViewForWeb();
            // Listed in alphabetical order by display name, not in save order (flow, level, rain).
            Assert.Equal(new[] { "Altura", "Caudal", "Chuva" }, parameters.GetAll().Select(p => p.DisplayName));
            // Only level has a moving series.
            Assert.Equal(new[] { "level" }, parameters.GetMovingTimeSeriesParameters().Select(p => p.Name));
            rain.DisplayName = "Precipitação";
            parameters.UpdateMonitoringStation(rain);
            // "Precipitação" sorts after Altura and Caudal, so rain stays last.
            Assert.Equal("Precipitação", parameters.GetAll().Last().DisplayName);

            var movingSeries = new MovingTimeSeriesWeb();
            Assert.Equal(alphaLevel.ID, movingSeries.GetByParameterAndStation(level.ID, alpha.ID).Single().ID);
            // When no moving series matches, the result is null rather than an empty list, and the
            // same holds for parameter ID 0.
            Assert.Null(movingSeries.GetByParameterAndStation(flow.ID, alpha.ID));
            Assert.Null(movingSeries.GetByParameterAndStation(0, alpha.ID));

            var series = new TimeSeriesValuesByTimeSeriesViewWeb();
            // Only two of flow's three series come back, both without a domain, so the Tejo series
            // is excluded.
            TimeSeries[] measured = series.GetByParameter(flow.ID).OrderBy(t => t.ID).ToArray();
            Assert.Equal(2, measured.Length);
            Assert.All(measured, t => Assert.Null(t.ModelDomainName));
            // The IsCyclic change is saved through the view and read back by a new query.
            measured[0].IsCyclic = true;
            series.UpdateTimeSeries(measured[0]);
            Assert.True(series.GetByParameter(flow.ID).Single(t => t.ID == measured[0].ID).IsCyclic);
        }
    }
}
