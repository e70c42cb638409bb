/*
 * Declares data access for MovingTimeSeries entities on top of IDALBase. It covers lookups by
 * parameter, by monitoring station or by both, a date-bounded search, the list of parameters in
 * use, and deletions. GetByMonitoringStationAndParameter returns one series, while the other
 * lookups return lists.
 */
#region Using Directives

using System;
using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface IMovingTimeSeriesDAL
        : IDALBase<MovingTimeSeries>
    {
        IList<CalviNor.Shared.Domain.MovingTimeSeries> GetByParameter(CalviNor.Shared.Domain.Parameter Parameter);
        IList<CalviNor.Shared.Domain.MovingTimeSeries> GetByMonitoringStation(CalviNor.Shared.Domain.MonitoringStation monitoringStation);
        CalviNor.Shared.Domain.MovingTimeSeries GetByMonitoringStationAndParameter(CalviNor.Shared.Domain.MonitoringStation monitoringStation, CalviNor.Shared.Domain.Parameter parameter);
        /// <summary>
        /// Takes only a start date, unlike the TimeSeries variant, which is bounded on both ends.
        /// </summary>
        IList<CalviNor.Shared.Domain.MovingTimeSeries> GetByParameterMonitoringStationAndDate(
                                       CalviNor.Shared.Domain.Parameter parameter, CalviNor.Shared.Domain.MonitoringStation ms, DateTime startDate);
        IList<CalviNor.Shared.Domain.Parameter> GetParameters();
        int DeleteByMonitoringStation(MonitoringStation monitoringStation);
        int DeleteByID(long id);
        int DeleteBeforeInstant(DateTime instant);
    }
}
