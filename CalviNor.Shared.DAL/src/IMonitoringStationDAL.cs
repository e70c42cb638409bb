#region Using Directives

using PT.FrameworkIntegration.DAL;
using System.Collections.Generic;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    /// <summary>
    /// Contract for station lookups and deletion.
    /// </summary>
    public interface IMonitoringStationDAL
        : IDALBase<MonitoringStation>
    {
        IList<MonitoringStation> GetSortByName();

        MonitoringStation GetByNameAndType(string monitoringStationName, MonitoringStation.MonitoringStationTypes type);

        /// <summary>
        /// Obtiene las estaciones por tipo.
        /// </summary>
        IList<MonitoringStation> GetByType(MonitoringStation.MonitoringStationTypes monitoringStationTypes);


        /// <summary>
        /// Returns the monitoring stations which TimeSeries are of a Parameter
        /// </summary>
        IList<MonitoringStation> GetByTimeSeriesParameter(Parameter p);
        /// <summary>
        /// Returns the monitoring stations which TimeSeries are of a Parameter Sort By Name
        /// </summary>
        IList<MonitoringStation> GetByTimeSeriesParameterSortByName(Parameter p);

        /// <summary>
        /// Stations found through moving time series of the parameter.
        /// </summary>
        IList<MonitoringStation> GetByMovingTimeSeriesParameter(Parameter p);

        /// <summary>
        /// Returns the number of rows deleted.
        /// </summary>
        int DeleteByID(long id);

    }
}
