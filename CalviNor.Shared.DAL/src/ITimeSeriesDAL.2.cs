/*
 * Defines the data-access contract for time series on top of the generic base for TimeSeries. It
 * adds lookups by parameter, monitoring station, series type, date window and model-domain name.
 * It also adds deletes by station, by ID or before an instant, each returning an int.
 */
using System;
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public interface ITimeSeriesDAL : IDALBase<TimeSeries>
    {
        IList<TimeSeries> GetByParameter(Parameter Parameter);

        IList<TimeSeries> GetMeasured();

        IList<TimeSeries> GetMeasuredByParameter(Parameter p);

        IList<TimeSeries> GetModelled();

        IList<TimeSeries> GetModelledByParameterAndModelDomain(Parameter p, string modelDomainName);

        IList<TimeSeries> GetModelledByModelDomain(string modelDomainName);

        /// <summary>
        /// Returns the names alone as strings, not TimeSeries objects.
        /// </summary>
        IList<string> GetModelDomainNames();

        /// <summary>
        /// This overload also filters by series type; the overload below leaves type out.
        /// </summary>
        IList<TimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, TimeSeries.TimeSeriesTypes type, DateTime startDate, DateTime endDate);

        IList<TimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, DateTime startDate, DateTime endDate);

        IList<TimeSeries> GetAllWithStationName();

        TimeSeries GetByParameterMonitoringStationAndType(Parameter parameter, MonitoringStation ms, TimeSeries.TimeSeriesTypes type);

        /// <summary>
        /// The type arrives here as a string, while the overload below takes the TimeSeriesTypes
        /// enum; both return a single series rather than a list.
        /// </summary>
        TimeSeries GetByParameterNameMonitoringStationNameAndTypeName(string parameter, string ms, string type);

        TimeSeries GetByParameterNameMonitoringStationNameAndType(string parameter, string ms, TimeSeries.TimeSeriesTypes type);

        IList<TimeSeries> GetByMonitoringStation(MonitoringStation ms);

        int DeleteByMonitoringStation(MonitoringStation monitoringStation);
        int DeleteByID(long id);
        int DeleteBeforeInstant(DateTime instant);
    }
}
