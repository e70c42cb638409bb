/*
 * Web-facing access to parameters: two reads and one save, each in its own session scope that the
 * using block disposes before the method returns, with any list built inside the scope and
 * returned after it.
 */
using System.Collections.Generic;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;

using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.Business.Views
{
    public class ParameterViewForWeb
    {
        public IList<Parameter> GetAll()
        {
            IList<Parameter> parameters;
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sessionDAL = new SharedDAL(sessionScope);
                parameters = sessionDAL.Parameter.GetSortByDisplayName();
            }

            return parameters;
        }

        public IList<Parameter> GetMovingTimeSeriesParameters()
        {
            IList<Parameter> parameters;
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sessionDAL = new SharedDAL(sessionScope);
                // The moving time series DAL is asked for its parameters, not the parameter DAL.
                parameters = sessionDAL.MovingTimeSeries.GetParameters();
            }

            return parameters;
        }

        public void UpdateMonitoringStation(Parameter parameter)
        {
            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                var sharedDAL = new SharedDAL(sessionScope);
                // Saves or updates the parameter passed in directly on the session scope.
                sessionScope.SaveOrUpdate(parameter);
            }
        }

    }
}
