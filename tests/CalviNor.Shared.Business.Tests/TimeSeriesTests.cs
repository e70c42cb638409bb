/*
 * Tests TimeSeriesHandler on written and in-memory series: ASCII and SWMM export, merging, time
 * interpolation, hourly, daily and monthly aggregation, patterns, flux and outlier removal, plus
 * the wind frequency reader and the ObjectValidator messages. Series are built by a helper from
 * pairs of hours after T0 and values, so every expected instant and bucket can be read off the
 * test data. Tests that touch disk use a TestFiles folder that is removed at the end.
 */
using System;
using System.IO;
using System.Linq;
using CalviNor.Shared.Business.WindFrequency;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class TimeSeriesTests
    {
        private static readonly DateTime T0 = new DateTime(2022, 3, 1);

        /// <summary>
        /// Values are added in the order given at one fixed location; the parameter is looked up in
        /// ParameterManager by name.
        /// </summary>
        private static TimeSeries Series(string parameter, params (double hours, double value)[] values)
        {
            var ts = new TimeSeries(ParameterManager.Instance.GetByName(parameter), new Point(10, 20));
            foreach (var v in values)
                ts.AddSeriesValue(new TimeSeriesValue(T0.AddHours(v.hours), v.value));
            return ts;
        }

        [Fact]
        public void SeriesIsWrittenAndReadBack()
        {
            using (var files = new TestFiles())
            {
                var ts = Series("rain", (0, 1.5), (1, 2.5), (2, 0));
                // A station is set before every ASCII write in these tests.
                ts.MonitoringStation = new MonitoringStation("gauge");

                TimeSeriesHandler.WriteToASCIIFile(ts, files["rain.srw"]);
                var back = TimeSeriesHandler.GetTimeSeriesFromASCIIFile(files["rain.srw"], "rain");

                // The reader resolves the parameter to the shared ParameterManager instance rather
                // than building a new one.
                Assert.Same(ParameterManager.Instance.GetByName("rain"), back.Parameter);
                Assert.Equal(new[] { T0, T0.AddHours(1), T0.AddHours(2) }, back.Values.Select(v => v.Instant));
                Assert.Equal(new[] { 1.5, 2.5, 0 }, back.Values.Select(v => v.Value));
                // Asking for a parameter the file does not hold gives null, not an empty series.
                Assert.Null(TimeSeriesHandler.GetTimeSeriesFromASCIIFile(files["rain.srw"], "flow"));
            }
        }

        [Fact]
        public void MergedFilesAreSortedByInstant()
        {
            using (var files = new TestFiles())
            {
                var later = Series("level", (5, 3), (6, 4));
                later.MonitoringStation = new MonitoringStation("st");
                var earlier = Series("level", (0, 1), (1, 2));
                earlier.MonitoringStation = new MonitoringStation("st");
                // The later series goes to the first file, so a sorted result shows the merge
                // orders by instant rather than by file.
                TimeSeriesHandler.WriteToASCIIFile(later, files["a.srw"]);
                TimeSeriesHandler.WriteToASCIIFile(earlier, files["b.srw"]);

                TimeSeriesHandler.MergeTimeSeries(new[] { files["a.srw"], files["b.srw"] }, files["m.srw"]);

                var merged = TimeSeriesHandler.GetTimeSeriesFromASCIIFile(files["m.srw"], "level");
                Assert.Equal(new[] { 1.0, 2, 3, 4 }, merged.Values.Select(v => v.Value));
            }
        }

        [Fact]
        public void SwmmFileHasOneLinePerValue()
        {
            using (var files = new TestFiles())
            {
                var ts = Series("rain", (0, 1.5), (1.5, 2));
                ts.MonitoringStation = new MonitoringStation("G1");

                TimeSeriesHandler.WriteToSWMMASCIIFile(ts, files["rain.dat"]);

                var lines = File.ReadAllLines(files["rain.dat"]).Where(l => l.Trim().Length > 0).ToArray();
                // Blank lines aside, the file holds exactly one line per value and no header.
                Assert.Equal(2, lines.Length);
                // Each line is station, year, month, day, hour, minute and value, space separated;
                // 1.5 h after T0 is hour 1, minute 30.
                Assert.StartsWith("G1 2022 3 1 1 30 ", lines[1]);
                Assert.Equal(2, double.Parse(lines[1].Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public void InterpolationInTime()
        {
            var ts = Series("q", (0, 10), (2, 20), (3, 20));

            // 30 minutes is a quarter of the 2 h gap: 10 + 0.25 × 10 = 12.5.
            Assert.Equal(12.5, TimeSeriesHandler.InterpolateInTime(T0.AddMinutes(30), ts).Value, 9);
            // An instant on the last sample returns that sample; one past the end gives null.
            Assert.Equal(20, TimeSeriesHandler.InterpolateInTime(T0.AddHours(3), ts).Value, 9);
            Assert.Null(TimeSeriesHandler.InterpolateInTime(T0.AddHours(4), ts));
            // This overload finds when a value is reached: 15 is halfway from 10 to 20, so 1 h
            // after T0.
            Assert.Equal(T0.AddHours(1), TimeSeriesHandler.InterpolateInTime(15.0, ts.Values[0], ts.Values[1]).Instant);
            // Both ends are 20, so 15 is never reached and the result is null.
            Assert.Null(TimeSeriesHandler.InterpolateInTime(15.0, ts.Values[1], ts.Values[2]));

            // A 1900 series is a monthly climatology: mid December blends December and January.
            var climate = new TimeSeries(ParameterManager.Instance.GetByName("t"), TimeSeries.TimeSeriesTypes.NotDefine);
            for (int m = 1; m <= 12; m++)
                climate.AddSeriesValue(new TimeSeriesValue(new DateTime(1900, m, 1), m == 1 ? 0 : m == 12 ? 31 : m));
            // The query year is set aside against the 1900 months: midway through December, 15.5
            // of 31 days, gives 31 + 0.5 × (0 − 31) = 15.5.
            Assert.Equal(15.5, TimeSeriesHandler.InterpolateInTime(new DateTime(2021, 12, 16, 12, 0, 0), climate).Value, 9);
        }

        [Fact]
        public void AveragesAndAccumulations()
        {
            // Samples at 0, 0.5, 1 and 24 hours and at 31 days, which lands in the next month.
            var ts = Series("rain", (0, 1), (0.5, 3), (1, 5), (24, 7), (24 * 31, 2));

            // Hour 0 holds 1 and 3, giving mean 2 and sum 4; every other hour holds one sample.
            Assert.Equal(new[] { 2.0, 5, 7, 2 }, TimeSeriesHandler.HourlyAverageSeries(ts).Values.Select(v => v.Value));
            Assert.Equal(new[] { 4.0, 5, 7, 2 }, TimeSeriesHandler.HourlyAccumulatedSeries(ts).Values.Select(v => v.Value));
            // The first day holds 1, 3 and 5: mean 3, sum 9.
            Assert.Equal(new[] { 3.0, 7, 2 }, TimeSeriesHandler.DailyAverageSeries(ts).Values.Select(v => v.Value));
            Assert.Equal(new[] { 9.0, 7, 2 }, TimeSeriesHandler.DailyAccumulatedSeries(ts).Values.Select(v => v.Value));
            // The first month holds 1, 3, 5 and 7: mean 4, sum 16; the 31-day sample is alone in
            // the next.
            Assert.Equal(new[] { 4.0, 2 }, TimeSeriesHandler.MonthlyAverageSeries(ts).Values.Select(v => v.Value));
            Assert.Equal(new[] { 16.0, 2 }, TimeSeriesHandler.MonthlyAccumulatedSeries(ts).Values.Select(v => v.Value));
            // Within two days the largest value is 7 at hour 24; the 31-day sample falls outside.
            Assert.Equal(7, TimeSeriesHandler.GetMaximumValue(ts, T0, T0.AddDays(2)));
        }

        [Fact]
        public void PatternsToAndFromSeries()
        {
            // Hour 6 is doubled and Tuesday halved; all other default factors are left as created.
            var hourly = Pattern.DefaultHouryPattern();
            hourly.DataValues[6].Factor = 2;
            var daily = Pattern.DefaultDailyPattern();
            daily.DataValues[(int)DayOfWeek.Tuesday].Factor = 0.5;

            // Hourly values from T0 through one hour before T0 plus 7 days, inclusive: 168 of
            // them, base 10.
            var series = TimeSeriesHandler.CreateTimeSeriesFromPattern(T0, T0.AddDays(7).AddHours(-1), 10, hourly, daily, Pattern.DefaultMontlyPattern());

            // 2022-03-01 is a Tuesday.
            Assert.Equal(168, series.Values.Count);
            // Tuesday 06:00: 10 × 2 × 0.5 = 10.
            Assert.Equal(10, series.Values[6].Value);
            // Wednesday 06:00: 10 × 2 = 20.
            Assert.Equal(20, series.Values[24 + 6].Value);

            // Hourly slots taken from Wednesdays and Thursdays only, keeping each slot's maximum.
            var pattern = TimeSeriesHandler.GetPatternFromTimeSeries(series, 60, "p", new[] { DayOfWeek.Wednesday, DayOfWeek.Thursday }, Pattern.PatternOperation.Maximum);
            Assert.Equal(24, pattern.DataValues.Count);
            Assert.Equal(1, pattern.TimeStep);
            // The maxima are 10 in 23 slots and 20 at hour 6, so the base is their mean, 250/24.
            Assert.Equal(250.0 / 24, pattern.BaseValue, 9);
            // A factor is the slot value over the base: 20 / (250/24) = 48/25.
            Assert.Equal(2 * 24.0 / 25, pattern.DataValues[6].Factor, 9);
        }

        [Fact]
        public void NinetyMinutePatternIsCountedInMinutes()
        {
            var ts = Series("q", Enumerable.Range(0, 24).Select(h => ((double)h, 1.0)).ToArray());

            // 90 minutes is not a whole number of hours, so the pattern is counted in minutes.
            var pattern = TimeSeriesHandler.GetPatternFromTimeSeries(ts, 90, "p", new[] { DayOfWeek.Tuesday });

            Assert.Equal(Pattern.PatternTimeUnits.Minutes, pattern.TimeUnits);
            // Slots every 90 minutes from 0 to 1350, 16 in all, cover one day.
            Assert.Equal(new[] { 0, 90, 1350 }, new[] { pattern.DataValues[0], pattern.DataValues[1], pattern.DataValues.Last() }.Select(d => d.Sequence));
        }

        [Fact]
        public void FluxOfFallingAndFlatSeriesKeepsEveryStep()
        {
            // Each step gives the change per 3600 s unit: 12−10 = 2, 11−12 = −1, 9−11 = −2; n
            // values yield n−1 results.
            var falling = TimeSeriesHandler.ComputeTimeSerieFlux(Series("level", (0, 10), (1, 12), (2, 11), (3, 9)), "flux", "m/h", 3600);
            var flat = TimeSeriesHandler.ComputeTimeSerieFlux(Series("level", (0, 10), (1, 12), (2, 10)), "flux", "m/h", 3600);

            Assert.Equal(new[] { 2.0, -1, -2 }, falling.Values.Select(v => v.Value));
            // A return to the starting level still keeps both steps, +2 then −2.
            Assert.Equal(new[] { 2.0, -2 }, flat.Values.Select(v => v.Value));
        }

        [Fact]
        public void OutliersOutsideBoundsAreRemoved()
        {
            var ts = Series("q", (0, -50), (1, 1), (2, 2), (3, 3), (4, 500));

            // The −50 and 500 lie outside 0..5 and are dropped; 1, 2 and 3 remain.
            var kept = TimeSeriesHandler.RemoveOutliersFromTimeSeries(ts, 0, 5, 100);

            Assert.Equal(new[] { 1.0, 2, 3 }, kept.Values.Select(v => v.Value));
        }

        [Fact]
        public void WindFrequencyFileIsRead()
        {
            using (var files = new TestFiles())
            {
                // Direction names match regardless of case and leading spaces, an unknown one maps
                // to Unknown instead of failing, and the third column is the average velocity.
                File.WriteAllLines(files["wind.dat"], new[]
                {
                    "<begin_windrose>", "N   12.5  3.2", " nne 7 4.1", "XYZ 1 1", "<end_windrose>",
                    "<begin_wind_analysis>", "2020-03-01 14:30:00 2020-03-02 06:00:00 5.5", "<end_wind_analysis>",
                });

                var view = WindFrequencyOutputView.LoadFromFile(files["wind.dat"]);

                Assert.Equal(new[] { WindRoseValue.WindRoseDirections.N, WindRoseValue.WindRoseDirections.NNE, WindRoseValue.WindRoseDirections.Unknown },
                    view.WindRoseValues.Select(v => v.Direction).ToArray());
                Assert.Equal(4.1, view.WindRoseValues[1].AverageVelocity);
                var period = view.WindCaracteristicPeriods.Single();
                // The analysis line holds start and end date-times followed by the average
                // frequency.
                Assert.Equal(new DateTime(2020, 3, 1, 14, 30, 0), period.StartInstant);
                Assert.Equal(5.5, period.AverageFrequency);
            }
        }

        [Fact]
        public void ValidatorsReportTheFirstFailingRule()
        {
            var existing = new Parameter("flow", "Flow");
            var all = new[] { existing };

            // Validators return an empty string when every rule passes; an object already in the
            // list is not counted as its own duplicate.
            Assert.Equal("", ObjectValidator.ValidateParameter(existing, all));
            Assert.Equal("No display name given", ObjectValidator.ValidateParameter(new Parameter("x", ""), all));
            // Name and display name are each checked against the existing parameters, with
            // separate messages.
            Assert.Equal("A parameter with the same name already exists", ObjectValidator.ValidateParameter(new Parameter("flow", "Other"), all));
            Assert.Equal("A parameter with the same display name already exists", ObjectValidator.ValidateParameter(new Parameter("flow2", "Flow"), all));

            var station = new MonitoringStation("A");
            Assert.Equal("A Monitoring Station with the same name already exists", ObjectValidator.ValidateMonitoringStation(new MonitoringStation("A"), new[] { station }));
            // A new series without a station fails on the station rule.
            Assert.Equal("Monitoring Station is not selected", ObjectValidator.ValidateTimeSeries(new TimeSeries(), new TimeSeries[0]));

            var server = new ActionServer { Name = "s", Description = "d", RemoteHostURL = "http://127.0.0.1:1" };
            Assert.Equal("", ObjectValidator.ValidateActionServer(server, new[] { server }));
            // Validation rewrites the server's URL in place, adding a trailing slash.
            Assert.Equal("http://127.0.0.1:1/", server.RemoteHostURL);
            // A null scenario fails on the domain check.
            Assert.Equal("No domain given", ObjectValidator.ValidateSimulationScenario(null, null));
        }
    }
}
