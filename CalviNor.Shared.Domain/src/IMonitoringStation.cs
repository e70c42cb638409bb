using System;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Interface for a monitoring station
    /// </summary>
    public interface IMonitoringStation
    {
        /// <summary>
        /// Identifier of the monitoring station
        /// </summary>
        long ID { get; set; }

        /// <summary>
        /// Name of the station
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Geographical latitude
        /// </summary>
        double Latitude { get; set; }

        /// <summary>
        /// Geographical longitude
        /// </summary>
        double Longitude { get; set; }

        /// <summary>
        /// Type of station
        /// </summary>
        MonitoringStation.MonitoringStationTypes StationType { get; set; }
    }
}
