/*
 * Looks up a station's moving time series for one parameter, returning null rather than an empty
 * list when either ID is zero or when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.Business.Views
{
    public class MovingTimeSeriesWeb
    {

        public IList<MovingTimeSeries> GetByParameterAndStation(long parameterID, long monitoringStationID)
        {
            if (parameterID == 0 || monitoringStationID == 0) return null;

            IList<MovingTimeSeries> mtsp;

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);

                var parameter = sharedDAL.Parameter.GetByID(parameterID);
                var mts = sharedDAL.MonitoringStation.GetByID(monitoringStationID).MovingTimeSeries;

                // Matching compares parameter IDs on the station's own collection, so a series at
                // the same station for another parameter is left out.
                mtsp = mts.Where(m => m.Parameter.ID == parameter.ID).ToList();

                if (mtsp.Count == 0) return null;
            }

            return mtsp;
        }
    }
}
