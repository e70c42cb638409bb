/*
 * Declares data access for TimeSeriesValue entities, covering reads by series, parameter,
 * monitoring station or date window, single-value lookups at an instant, deletions and counts. The
 * three GetByStartDateAndEndDate overloads narrow the window by a TimeSeries object, by station
 * and parameter IDs, or by the dates alone. Unlike IMovingTimeSeriesValueDAL, GetMaxDate and
 * GetMinDate here take no station. The Count methods return long, while the Delete methods return
 * int.
 */
#region Using Directives

using System;
using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface ITimeSeriesValueDAL
        : IDALBase<TimeSeriesValue>
    {
        IList<TimeSeriesValue> GetByStartDateAndEndDate(TimeSeries TimeSeries, DateTime StartDate, DateTime EndDate);

        /// <summary>
        /// Takes numeric IDs instead of entities, so the caller does not need the station or
        /// parameter objects in hand.
        /// </summary>
        IList<TimeSeriesValue> GetByStartDateAndEndDate(long StationID, long ParameterID, DateTime StartDate, DateTime EndDate);

        TimeSeriesValue GetTimeSeriesValue(TimeSeries TimeSeries, DateTime Instant, bool Before);

        TimeSeriesValue GetTimeSeriesValueByTimeSeriesAndDate(TimeSeries TimeSeries, DateTime date);

        IList<TimeSeriesValue> GetByTimeSeries(TimeSeries TimeSeries);

        /// <summary>
        /// Retorna el value correspondiente a la última instancia de tiempo
        /// </summary>
        TimeSeriesValue GetMaxDate();

        /// <summary>
        /// Retorna el value correspondiente a la primera instancia de tiempo
        /// </summary>
        TimeSeriesValue GetMinDate();

        IList<TimeSeriesValue> GetByParameter(Parameter parameter);

        IList<TimeSeriesValue> GetByParameterStartEndDate(Parameter parameter, DateTime StartDate, DateTime EndDate);

        IList<TimeSeriesValue> GetByMonitoringStationStartDateAndEndDate(MonitoringStation MonitoringStation, DateTime StartDate, DateTime EndDate);

        IList<TimeSeriesValue> GetByMonitoringStation(MonitoringStation MonitoringStation);

        IList<TimeSeriesValue> GetByStartDateAndEndDate(DateTime StartDate, DateTime EndDate);

        int DeleteByTimeSeries(TimeSeries timeSeries);

        int DeleteByMonitoringStation(MonitoringStation monitoringStation);

        int DeleteBeforeInstant(DateTime instant);

        /// <summary>
        /// Combines the per-series deletion and the age-based deletion into one call.
        /// </summary>
        int DeleteByTimeSeriesBeforeInstant(TimeSeries timeSeries, DateTime instant);

        long CountByModelDomain(string modelDomainName);

        long CountModelledByMonitoringStations(MonitoringStation monitoringStation);

        long CountMeasuredByMonitoringStations(MonitoringStation monitoringStation);
    }
}
