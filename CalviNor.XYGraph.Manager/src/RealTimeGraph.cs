/*
 * Holds the settings for a graph that pairs a measured and a modelled time series over a 48-hour
 * back and forward window by default. Only the series IDs go into XML, and setting an ID loads
 * that series through a new session scope, so deserializing a graph reads each nonzero series from
 * the data layer.
 */
using System;
using System.Xml.Serialization;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.XYGraph.Manager
{
    [Serializable]
    public class RealTimeGraph : SmallGraph
    {
        [XmlIgnore]
        public TimeSeries MeasuredSeries { get; set; }
        [XmlIgnore]
        public TimeSeries ModelledSeries { get; set; }

        /// <summary>
        /// Serialized in place of MeasuredSeries; a null series is written as 0, and 0 read back
        /// clears the series again.
        /// </summary>
        public long MeasuredSeriesID
        {
            get { return MeasuredSeries == null ? 0 : MeasuredSeries.ID; }
            set
            {
                if (value == 0)
                {
                    MeasuredSeries = null;
                    return;
                }

                // Each nonzero assignment, including one made during deserialization, opens its
                // own session scope and loads the series with its Values and MonitoringStation
                // before the scope is disposed.
                using (ISessionScope scope = BDManagerBaseClass.Instance.NewISessionScope(false))
                {
                    var sdal = new CalviNor.Shared.DAL.SharedDAL(scope);
                    MeasuredSeries = sdal.TimeSeries.GetByID(value, "Values", "MonitoringStation");
                }
            }
        }

        public long ModelledSeriesID
        {
            get { return ModelledSeries == null ? 0 : ModelledSeries.ID; }
            set
            {
                if (value == 0)
                {
                    ModelledSeries = null;
                    return;
                }

                using (ISessionScope scope = BDManagerBaseClass.Instance.NewISessionScope(false))
                {
                    var sdal = new CalviNor.Shared.DAL.SharedDAL(scope);
                    ModelledSeries = sdal.TimeSeries.GetByID(value, "Values", "MonitoringStation");
                }
            }
        }
        

        public RealTimeGraph()
        {
            BackHours = 48;
            ForwardHours = 48;
        }

        /// <summary>
        /// Chaining to the parameterless constructor sets the 48-hour defaults first; the template
        /// and both series are then assigned directly, with no database load.
        /// </summary>
        public RealTimeGraph(string templateFile, TimeSeries measuredSeries, TimeSeries modelledSeries) : this()
        {
            TemplateFile = templateFile;
            MeasuredSeries = measuredSeries;
            ModelledSeries = modelledSeries;
        }
    }
}
