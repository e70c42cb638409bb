/*
 * Report of one time series' values within the window. CalculateModel stores the window, loads the
 * series by TimeSeriesID, keeps its name without the parameter, and wraps each value in range in a
 * TimeSeriesValueView. The parameter, station and coordinate properties read through the loaded
 * series, so they need CalculateModel first.
 */
using System;
using System.Collections.Generic;
using CalviNor.Shared.DAL;
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    public class TimesseriesValuesByTimeSeriesView : BaseReport
    {
        /// <summary>
        /// TimeSeriesID and ShowDetectionLimits can only be written from outside and are read by
        /// CalculateModel, so both must be set before it runs.
        /// </summary>
        public long TimeSeriesID { private get; set; }
        public bool ShowDetectionLimits { private get; set; }
        public string ParameterName { get { return timeSeries.Parameter.DisplayName; } }
        public string ParameterUnits { get { return timeSeries.Parameter.Units; } }
        public string MonitoringStation { get { return timeSeries.MonitoringStationName; } }
        /// <summary>
        /// Four decimals in the current culture; for example, longitude -8.6 gives "-8.6000" where
        /// the decimal separator is a dot.
        /// </summary>
        public string Latitude { get { return timeSeries.MonitoringStation.Latitude.ToString("N4"); } }
        public string Longitude { get { return timeSeries.MonitoringStation.Longitude.ToString("N4"); } }
        public string SeriesName { get; private set; }

        public IList<TimeSeriesValueView> SeriesValues { get; private set; }

        private TimeSeries timeSeries;

        public TimesseriesValuesByTimeSeriesView()
        {
            SeriesValues = new List<TimeSeriesValueView>();
        }

        public override void CalculateModel(DateTime startInstant, DateTime endInstant)
        {
            base.CalculateModel(startInstant, endInstant);

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);
                timeSeries = sharedDAL.TimeSeries.GetByID(TimeSeriesID);
                SeriesName = timeSeries.NameWithoutParameter;
                var tsv = sharedDAL.TimeSeriesValue.GetByStartDateAndEndDate(timeSeries, StartInstant, FinalInstant);
                foreach (var seriesValue in tsv)
                {
                    SeriesValues.Add(new TimeSeriesValueView(seriesValue, ShowDetectionLimits));
                }
            
            }
        }
    }
}
