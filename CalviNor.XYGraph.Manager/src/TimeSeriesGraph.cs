/*
 * Settings for a graph of a single time series with a default window of six hours on each side.
 * The series is excluded from XML, and this class has no ID property for it, so it is null after
 * deserialization.
 */
using System.Xml.Serialization;
using CalviNor.Shared.Domain;

namespace CalviNor.XYGraph.Manager
{
    public class TimeSeriesGraph : SmallGraph
    {
        [XmlIgnore]
        public TimeSeries TimeSeries { get; set; }

        public TimeSeriesGraph()
        {
            BackHours = 6;
            ForwardHours = 6;
        }

        /// <summary>
        /// Sets the six-hour defaults through this() before storing the template and series.
        /// </summary>
        public TimeSeriesGraph(string templateFile, TimeSeries timeSeries) : this()
        {
            TemplateFile = templateFile;
            TimeSeries = timeSeries;
        }
}
}
