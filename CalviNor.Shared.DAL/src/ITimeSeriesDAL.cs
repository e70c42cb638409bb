#region Using Directives

using System;
using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    /// <summary>
    /// Contract for time series; measured series have no model domain name, modelled ones have one.
    /// </summary>
    public interface ITimeSeriesDAL
        : IDALBase<TimeSeries>
    {
        /// <summary>
        /// Get the TimeSeries of a Parameter
        /// </summary>
        /// <param name="Parameter">Parameter</param>
        IList<TimeSeries> GetByParameter(Parameter Parameter);

        /// <summary>
        /// A series qualifies if any of its values lies between the dates.
        /// </summary>
        IList<TimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, TimeSeries.TimeSeriesTypes type,DateTime startDate, DateTime endDate);

        IList<TimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Get a TimeSeries for a Parameter, MoniorinStation and Type
        /// </summary>
        TimeSeries GetByParameterMonitoringStationAndType(Parameter parameter, MonitoringStation ms, TimeSeries.TimeSeriesTypes type); 

        /// <summary>
        /// Get a TimeSeries for a Parameter, MoniorinStation and Type
        /// </summary>
        TimeSeries GetByParameterNameMonitoringStationNameAndTypeName( string parameter, string ms, string type);

        /// <summary>
        /// Looks up by parameter display name and station name.
        /// </summary>
        TimeSeries GetByParameterNameMonitoringStationNameAndType(string parameter, string ms, TimeSeries.TimeSeriesTypes type); 

        IList<TimeSeries> GetByParameterAndModelDomain(Parameter parameter, string modelDomainName);

        IList<TimeSeries> GetByMonitoringStationAndModelDomain(MonitoringStation monitoringStation, string modelDomainName);
        /// <summary>
        /// Get's the Measured TimeSeries
        /// </summary>
        IList<TimeSeries> GetMeasured();

        /// <summary>
        /// Get's the Measured TimeSeries by parameter
        /// </summary>
        IList<TimeSeries> GetMeasuredByParameter(Parameter p);

        /// <summary>
        /// Get's the Modelled TimeSeries
        /// </summary>
        IList<TimeSeries> GetModelled();

        /// <summary>
        /// Get's the Modelled TimeSeries
        /// </summary>
        IList<TimeSeries> GetModelledByParameterAndModelDomain(Parameter p, string modelDomainName);

        IList<TimeSeries> GetModelledByModelDomain(string modelDomainName);

        /// <summary>
        /// Returns only non-empty domain names.
        /// </summary>
        IList<string> GetModelDomainNames();

        /// <summary>
        /// Get all the timeseries joining them to their monitoring stations
        /// </summary>
        /// <returns>IList<TimeSeries></returns>
        IList<TimeSeries> GetAllWithStationName();

        IList<TimeSeries> GetByMonitoringStation(MonitoringStation ms);

        /// <summary>
        /// Delete methods return the number of rows removed.
        /// </summary>
        int DeleteByMonitoringStation(MonitoringStation monitoringStation);

        int DeleteByID(long id);

        int DeleteBeforeInstant(DateTime instant);


    }
}
