/*
 * Defines the data-access contract for single time-series values on top of the generic base for
 * TimeSeriesValue. Reads select by series, station, parameter or date window. Deletes work by
 * series, by station or by a cutoff instant and return int, while counts come back as long.
 */
using System;
using System.Collections.Generic;
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.DAL
{
    public interface ITimeSeriesValueDAL : IDALBase<TimeSeriesValue>
    {
        IList<TimeSeriesValue> GetByStartDateAndEndDate(TimeSeries TimeSeries, DateTime StartDate, DateTime EndDate);
        /// <summary>
        /// Selects by raw station and parameter IDs, so callers need no loaded entities; the next
        /// overload drops every filter but the date window.
        /// </summary>
        IList<TimeSeriesValue> GetByStartDateAndEndDate(long StationID, long ParameterID, DateTime StartDate, DateTime EndDate);
        IList<TimeSeriesValue> GetByStartDateAndEndDate(DateTime StartDate, DateTime EndDate);

        TimeSeriesValue GetTimeSeriesValue(TimeSeries TimeSeries, DateTime Instant, bool Before);

        IList<TimeSeriesValue> GetByTimeSeries(TimeSeries TimeSeries);

        /// <summary>
        /// Returns a whole TimeSeriesValue rather than a bare DateTime, as GetMinDate does too.
        /// </summary>
        TimeSeriesValue GetMaxDate();

        TimeSeriesValue GetMinDate();

        IList<TimeSeriesValue> GetByParameter(Parameter parameter);

        IList<TimeSeriesValue> GetByParameterStartEndDate(Parameter parameter, DateTime startDate, DateTime endDate);

        TimeSeriesValue GetTimeSeriesValueByTimeSeriesAndDate(TimeSeries TimeSeries, DateTime Instant);

        IList<TimeSeriesValue> GetByMonitoringStationStartDateAndEndDate(MonitoringStation MonitoringStation, DateTime StartDate, DateTime EndDate);

        IList<TimeSeriesValue> GetByMonitoringStation(MonitoringStation MonitoringStation);

        int DeleteByTimeSeries(TimeSeries timeSeries);

        int DeleteByMonitoringStation(MonitoringStation monitoringStation);

        int DeleteBeforeInstant(DateTime instant);

        /// <summary>
        /// Combines the series filter with the cutoff instant.
        /// </summary>
        int DeleteByTimeSeriesBeforeInstant(TimeSeries timeSeries, DateTime instant);

        long CountByModelDomain(string modelDomainName);

        long CountModelledByMonitoringStations(MonitoringStation monitoringStation);

        long CountMeasuredByMonitoringStations(MonitoringStation monitoringStation);
    }
}
