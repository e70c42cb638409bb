/*
 * Web-facing reads and saves of monitoring stations. Each method opens its own session scope,
 * builds a SharedDAL on it, runs one query or one save, and lets the using block dispose the scope
 * before returning. The lists are produced inside the scope and handed back after it is disposed,
 * so no scope outlives a call.
 */
using System.Collections.Generic;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;

using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.Business.Views
{
    public class MSViewForWeb
    {
        public IList<MonitoringStation> GetAll()
        {
            IList<MonitoringStation> stations;
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sessionDAL = new SharedDAL(sessionScope);
                stations = sessionDAL.MonitoringStation.GetSortByName();
            }

            return stations;
        }

        public IList<MonitoringStation> GetByParameter(long parameterID)
        {
            IList<MonitoringStation> stations;
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sessionDAL = new SharedDAL(sessionScope);
                // The parameter entity is loaded first because the station query takes the entity,
                // not its ID.
                var parameter = sessionDAL.Parameter.GetByID(parameterID);

                stations = sessionDAL.MonitoringStation.GetByTimeSeriesParameterSortByName(parameter);
            }

            return stations;
        }

        public void UpdateMonitoringStation(MonitoringStation ms)
        {
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                var sharedDAL = new SharedDAL(sessionScope);
                sessionScope.SaveOrUpdate(ms);
            }
        }

        public IList<MonitoringStation> GetByParameterForMovingTimeSeries(long parameterID)
        {
            IList<MonitoringStation> stations;
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sessionDAL = new SharedDAL(sessionScope);
                var parameter = sessionDAL.Parameter.GetByID(parameterID);

                // Same lookup as GetByParameter, but stations are found through moving time series
                // for the parameter instead of time series.
                stations = sessionDAL.MonitoringStation.GetByMovingTimeSeriesParameter(parameter);
            }

            return stations;
        }
    }
}
