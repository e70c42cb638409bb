/*
 * Report of all time series values at one station within the window. CalculateModel stores the
 * window, loads the station by MonitoringStationID, fetches its values between StartInstant and
 * FinalInstant, and wraps each one in a TimeSeriesValueView in the order the DAL returns them.
 * MonitoringStation, Latitude and Longitude read the loaded station, so they need CalculateModel
 * first.
 */
using System;
using System.Collections.Generic;
using CalviNor.Shared.DAL;
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    public class TimesseriesValuesByMonitoringStationView : BaseReport
    {
        private MonitoringStation monitoringStation;
        public bool ShowDetectionLimit { private get; set; }
        public long MonitoringStationID { private get; set; }
        public string MonitoringStation { get { return monitoringStation.Name; } }
        /// <summary>
        /// Coordinates use four decimals in the current culture; for example, 41.15 becomes
        /// "41.1500" where the decimal separator is a dot.
        /// </summary>
        public string Latitude { get { return monitoringStation.Latitude.ToString("N4"); } }
        public string Longitude { get { return monitoringStation.Longitude.ToString("N4"); } }
        public IList<TimeSeriesValueView> SeriesValues { get; private set; }

        public TimesseriesValuesByMonitoringStationView()
        {
            SeriesValues = new List<TimeSeriesValueView>();
        }

        public override void CalculateModel(DateTime startInstant, DateTime endInstant)
        {
            base.CalculateModel(startInstant, endInstant);

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);
                monitoringStation = sharedDAL.MonitoringStation.GetByID(MonitoringStationID);

                var tsv = sharedDAL.TimeSeriesValue.GetByMonitoringStationStartDateAndEndDate(monitoringStation, StartInstant, FinalInstant);
                foreach (var seriesValue in tsv)
                {
                    SeriesValues.Add(new TimeSeriesValueView(seriesValue, ShowDetectionLimit));
                }
            }
        }
    }
}
