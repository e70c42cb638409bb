/*
 * Web-facing read and save of time series. Each method opens its own session scope, and the read
 * returns its list after that scope has been disposed.
 */
using System.Collections.Generic;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;

using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.Business.Views
{
    public class TimeSeriesValuesByTimeSeriesViewWeb
    {

        public IList<TimeSeries> GetByParameter(long parameterID)
        {
            IList<TimeSeries> timeSerie;

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);
                // The parameter entity is loaded first because the measured-series query takes the
                // entity rather than the ID.
                var parameter = sharedDAL.Parameter.GetByID(parameterID);

                timeSerie = sharedDAL.TimeSeries.GetMeasuredByParameter(parameter);
            }

            return timeSerie;
        }

        public void UpdateTimeSeries(TimeSeries timeSeries)
        {
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                var sharedDAL = new SharedDAL(sessionScope);
                sessionScope.SaveOrUpdate(timeSeries);
            }
        }
    }
}
