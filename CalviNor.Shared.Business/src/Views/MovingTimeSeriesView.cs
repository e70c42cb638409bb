/*
 * Report model for a single moving time series. CalculateModel sets the window through the base
 * class, loads the series by MovingTimeSeriesID, copies its station name, parameter name and
 * units, and wraps each of its values in a MovingTimeSeriesValuesView. FormattedDate reads the
 * loaded series, so it works only after CalculateModel.
 */
using System.Collections.Generic;
using CalviNor.Shared.DAL;
using CalviNor.Utils;
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.Business.Views
{
    public class MovingTimeSeriesView : BaseReport
    {
        public long MovingTimeSeriesID { private get; set; }
        public string MonitoringStation { get; private set;}
        public string Parameter { get; private set; }
        public string ParameterUnits { get; private set; }
        private MovingTimeSeries movingTimeSeries;

        public string FormattedDate
        {
            get { return DateTimeManager.FormattedDate(movingTimeSeries.Date, DateTimeManager.DateTimeFormats.Datetime); }
        }

        public IList<MovingTimeSeriesValuesView> MovingTimeSeriesValues { get; private set; }

        public MovingTimeSeriesView()
        {
            // Created empty here and only appended to, so calling CalculateModel twice on the same
            // instance adds the values a second time.
            MovingTimeSeriesValues = new List<MovingTimeSeriesValuesView>();
        }

        public override void CalculateModel(System.DateTime startInstant, System.DateTime endInstant)
        {
            base.CalculateModel(startInstant, endInstant);

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);

                movingTimeSeries = sharedDAL.MovingTimeSeries.GetByID(MovingTimeSeriesID);
                MonitoringStation = movingTimeSeries.MonitoringStationName;
                Parameter = movingTimeSeries.Parameter.DisplayName;
                ParameterUnits = movingTimeSeries.Parameter.Units;

                // Values are fetched for the whole series; the start and end instants given to
                // CalculateModel do not filter them.
                var mtsv = sharedDAL.MovingTimeSeriesValue.GetByMovingTimeSeries(movingTimeSeries);
                foreach (var seriesValue in mtsv)
                {
                    MovingTimeSeriesValues.Add(new MovingTimeSeriesValuesView(seriesValue));
                }
            }
        }
    }
}
