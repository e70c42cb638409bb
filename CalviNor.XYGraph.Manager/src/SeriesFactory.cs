/*
 * Builds and fills Windows Forms chart series from time series values, mapping each value's
 * Instant to X and its Value to Y. Two methods create new series, and two rebind the points of a
 * series that already exists. Every method binds through DataBindXY, which replaces the series'
 * current points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using CalviNor.Shared.Domain;

namespace CalviNor.XYGraph.Manager
{
    public static class SeriesFactory
    {
        public static Series CreateSeriesFromTimeSeries(TimeSeries timeSeries)
        {
            var result = new Series();
            result.XAxisType = AxisType.Primary;
            result.YAxisType = AxisType.Primary;
            result.ChartType = SeriesChartType.FastLine;
            result.BorderWidth = 2;
            
            IList<DateTime> dtXVals = new List<DateTime>();
            IList<double> dblYVals = new List<double>();

            // Values are sorted by Instant so the FastLine is drawn left to right; the bind
            // methods below keep the values in their given order.
            foreach (var val in timeSeries.Values.OrderBy(x => x.Instant))
            {
                dtXVals.Add(val.Instant);
                dblYVals.Add(val.Value);
            }
            result.Points.DataBindXY(dtXVals, dblYVals);
            // The series is named from the time series' ToString, so legend entries follow that
            // text.
            result.Name = timeSeries.ToString();
            return result;
        }

        /// <summary>
        /// Draws a vertical marker at one instant: with an instant of 12:00, a min of 0 and a max
        /// of 10, the two points (12:00, 0) and (12:00, 10) form a single upright segment.
        /// </summary>
        public static Series CreateCurrentDateTimeSeries(string name, DateTime instant, double min, double max)
        {
            var result = new Series(name);

            result.XAxisType = AxisType.Primary;
            result.YAxisType = AxisType.Primary;
            result.ChartType = SeriesChartType.Line;
            result.BorderWidth = 3;
            result.Color = Color.OrangeRed;
            // The marker is kept out of the legend so that only the data series are listed there.
            result.IsVisibleInLegend = false;

            IList<DateTime> dtXVals = new List<DateTime>();
            IList<double> dblYVals = new List<double>();

            dtXVals.Add(instant);
            dtXVals.Add(instant);
            dblYVals.Add(min);
            dblYVals.Add(max);

            result.Points.DataBindXY(dtXVals, dblYVals);

            return result;
        }

        /// <summary>
        /// Reads timeSeries.Values unsorted, so the points keep the collection's order.
        /// </summary>
        public static void BindSeriesToTimeSeries(Series series, TimeSeries timeSeries)
        {
            IList<DateTime> dtXVals = new List<DateTime>();
            IList<double> dblYVals = new List<double>();

            foreach (var val in timeSeries.Values)
            {
                dtXVals.Add(val.Instant);
                dblYVals.Add(val.Value);
            }
            series.Points.DataBindXY(dtXVals, dblYVals);
        }

        /// <summary>
        /// Refreshes a series from a given list of values, for example a subset, without a
        /// TimeSeries around it.
        /// </summary>
        public static void BindSeriesValues(Series series, IList<TimeSeriesValue> seriesValues)
        {
            IList<DateTime> dtXVals = new List<DateTime>();
            IList<double> dblYVals = new List<double>();

            foreach (var val in seriesValues)
            {
                dtXVals.Add(val.Instant);
                dblYVals.Add(val.Value);
            }
            series.Points.DataBindXY(dtXVals, dblYVals);
        }
    }
}
