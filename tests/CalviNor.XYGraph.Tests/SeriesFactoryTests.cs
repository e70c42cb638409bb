/*
 * Checks how chart series are built from time series. A new series sorts its points by instant and
 * uses dates as OLE Automation X values. The current-time marker is a two-point vertical line, and
 * binding to another series keeps stored order and replaces the earlier points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using CalviNor.Shared.Domain;
using CalviNor.XYGraph.Manager;
using Xunit;

namespace CalviNor.XYGraph.Tests
{
    public class SeriesFactoryTests
    {
        private static readonly DateTime T0 = new DateTime(2020, 3, 1, 12, 0, 0);

        /// <summary>
        /// Builds a series in the "Estuary" domain, with values at whole-hour offsets from T0 in
        /// the order given.
        /// </summary>
        private static TimeSeries MakeSeries(params (int hours, double value)[] values)
        {
            var ts = new TimeSeries { ModelDomainName = "Estuary" };
            foreach (var (hours, value) in values)
                ts.AddSeriesValue(new TimeSeriesValue(T0.AddHours(hours), value));
            return ts;
        }

        [Fact]
        public void CreateSeriesFromTimeSeries_SortsPointsByInstant()
        {
            var ts = MakeSeries((2, 20.0), (0, 5.5), (1, 7.0));

            Series series = SeriesFactory.CreateSeriesFromTimeSeries(ts);

            Assert.Equal(SeriesChartType.FastLine, series.ChartType);
            Assert.Equal(2, series.BorderWidth);
            Assert.Equal(ts.ToString(), series.Name);
            // X values are the OLE Automation form of each instant, sorted ascending even though
            // the input was hours 2, 0, 1.
            Assert.Equal(new[] { 0, 1, 2 }.Select(h => T0.AddHours(h).ToOADate()), series.Points.Select(p => p.XValue));
            Assert.Equal(new[] { 5.5, 7.0, 20.0 }, series.Points.Select(p => p.YValues[0]));
        }

        [Fact]
        public void CreateCurrentDateTimeSeries_IsAVerticalLineOutOfTheLegend()
        {
            Series now = SeriesFactory.CreateCurrentDateTimeSeries("Now", T0, -1.0, 4.0);

            Assert.Equal("Now", now.Name);
            Assert.Equal(Color.OrangeRed, now.Color);
            Assert.False(now.IsVisibleInLegend);
            // Both points share the X of T0, so the two Y values from -1 to 4 draw a vertical
            // line.
            Assert.All(now.Points, p => Assert.Equal(T0.ToOADate(), p.XValue));
            Assert.Equal(new[] { -1.0, 4.0 }, now.Points.Select(p => p.YValues[0]));
        }

        [Fact]
        public void Bind_KeepsStoredOrderAndReplacesOldPoints()
        {
            var series = SeriesFactory.CreateSeriesFromTimeSeries(MakeSeries((0, 1.0), (1, 2.0), (2, 3.0)));

            // Unlike creation, binding keeps the stored order (hour 5 before hour 4) and drops the
            // three earlier points.
            SeriesFactory.BindSeriesToTimeSeries(series, MakeSeries((5, 50.0), (4, 40.0)));
            Assert.Equal(new[] { 5, 4 }.Select(h => T0.AddHours(h).ToOADate()), series.Points.Select(p => p.XValue));
            Assert.Equal(new[] { 50.0, 40.0 }, series.Points.Select(p => p.YValues[0]));

            // Binding an empty list leaves the series with no points.
            SeriesFactory.BindSeriesValues(series, new List<TimeSeriesValue>());
            Assert.Empty(series.Points);
        }
    }
}
