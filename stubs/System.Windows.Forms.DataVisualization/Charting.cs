// Stand-in for System.Windows.Forms.DataVisualization (MS Chart), whose Mono build is an empty
// shell (Series.Points is null, DataBindXY throws): the series, data points and enums that
// 005 SeriesFactory sets, holding the points in memory. Nothing here draws.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>Column is what a new series starts with, as in the library.</summary>
    public enum SeriesChartType { Column, Line, FastLine }

    public enum AxisType { Primary, Secondary }

    /// <summary>One point: X as a double (dates as OLE automation dates) and its Y values.</summary>
    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public DataPoint(double xValue, double[] yValues)
        {
            XValue = xValue;
            YValues = yValues;
        }

        public double XValue { get; set; }

        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        /// <summary>
        /// Replaces the points with one point per X value, the n-th Y of each source going with the
        /// n-th X; dates become OLE automation dates. Throws when a Y source has another count.
        /// </summary>
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            Clear();
            var yEnumerators = new IEnumerator[yValues.Length];
            for (int i = 0; i < yValues.Length; i++)
                yEnumerators[i] = yValues[i].GetEnumerator();

            foreach (object x in xValue)
            {
                var ys = new double[yEnumerators.Length];
                for (int i = 0; i < yEnumerators.Length; i++)
                {
                    if (!yEnumerators[i].MoveNext())
                        throw new ArgumentException("The Y values are fewer than the X values.", "yValues");
                    ys[i] = ToDouble(yEnumerators[i].Current);
                }
                Add(new DataPoint(ToDouble(x), ys));
            }
            foreach (IEnumerator y in yEnumerators)
            {
                if (y.MoveNext())
                    throw new ArgumentException("The Y values are more than the X values.", "yValues");
            }
        }

        private static double ToDouble(object value)
        {
            return value is DateTime date ? date.ToOADate() : Convert.ToDouble(value);
        }
    }

    public class Series
    {
        public Series() : this(string.Empty)
        {
        }

        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection();
            BorderWidth = 1;
            IsVisibleInLegend = true;
        }

        public string Name { get; set; }

        public DataPointCollection Points { get; }

        public SeriesChartType ChartType { get; set; }

        public AxisType XAxisType { get; set; }

        public AxisType YAxisType { get; set; }

        public int BorderWidth { get; set; }

        public Color Color { get; set; }

        public bool IsVisibleInLegend { get; set; }
    }
}
