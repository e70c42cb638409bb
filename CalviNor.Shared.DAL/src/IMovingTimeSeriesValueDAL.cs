/*
 * Declares data access for MovingTimeSeriesValue entities: range and single-instant reads for one
 * moving series, earliest and latest values per monitoring station, and deletions by series, by
 * station or by age. GetMaxDate and GetMinDate take a station here, unlike their counterparts in
 * ITimeSeriesValueDAL.
 */
#region Using Directives

using System;
using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface IMovingTimeSeriesValueDAL
        : IDALBase<MovingTimeSeriesValue>
    {
        IList<MovingTimeSeriesValue> GetByStartDateAndEndDate(MovingTimeSeries MovingTimeSeries, DateTime StartDate, DateTime EndDate);
        MovingTimeSeriesValue GetMovingTimeSeriesValue(MovingTimeSeries MovingTimeSeries, DateTime Instant, bool Before);
        IList<MovingTimeSeriesValue> GetByMovingTimeSeries(MovingTimeSeries movingTimeSeries);
        MovingTimeSeriesValue GetMaxDate(MonitoringStation ms);
        MovingTimeSeriesValue GetMinDate(MonitoringStation ms);
        int DeleteByMovingTimeSeries(MovingTimeSeries timeSeries);
        int DeleteByMonitoringStation(MonitoringStation monitoringStation);
        int DeleteBeforeInstant(DateTime instant);
    }


}
