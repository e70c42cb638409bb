/*
 * Queries and deletes MonitoringStation rows through the scope's NHibernate session, by name, by
 * station type, or through the TimeSeries and MovingTimeSeries that point at a station. Lookups by
 * parameter follow the series side of the relation, so a station with no series for that parameter
 * never appears.
 */
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Criterion;
using NHibernate.Transform;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class MonitoringStationDAL : DALBase<MonitoringStation>, IMonitoringStationDAL
    {
        public MonitoringStationDAL(ISessionScope sc)
            : base(sc) { }

        public IList<MonitoringStation> GetSortByName()
        {
            return Scope.Session.CreateCriteria(typeof(MonitoringStation))
                .AddOrder(Order.Asc("Name")).List<MonitoringStation>();
        }

        public MonitoringStation GetByNameAndType(string monitoringStationName, MonitoringStation.MonitoringStationTypes type)
        {
            // Both name and type must match; returns null when none does, and UniqueResult throws
            // if more than one row matches.
            return Scope.Session.CreateCriteria(typeof(MonitoringStation))                .Add(Restrictions.Eq("Name", monitoringStationName))
                .Add(Restrictions.Eq("StationType", type)
                ).UniqueResult<MonitoringStation>();
        }

        public IList<MonitoringStation> GetByType(MonitoringStation.MonitoringStationTypes monitoringStationTypes)
        {
            return Scope.Session.CreateCriteria(typeof(MonitoringStation))
                .Add(Restrictions.Eq("StationType", monitoringStationTypes)).List<MonitoringStation>();
        }

        public IList<MonitoringStation> GetByTimeSeriesParameter(Parameter p)
        {
            // Distinct collapses a station that has several series for the same parameter into one
            // entry; the order of the list is not specified.
            return Scope.Session.CreateQuery("select distinct ts.MonitoringStation from TimeSeries ts where ts.Parameter = :parameter").SetEntity("parameter", p).List<MonitoringStation>();
        }

        public IList<MonitoringStation> GetByTimeSeriesParameterSortByName(Parameter p)
        {
            // The alias makes an inner join to the station's TimeSeries, giving one row per
            // matching series; the transformer then drops the repeated stations in memory, keeping
            // the Name order.
            return Scope.Session.CreateCriteria(typeof(MonitoringStation)).CreateAlias("TimeSeries", "ts").Add(Restrictions.Eq("ts.Parameter", p)).AddOrder(Order.Asc("Name")).SetResultTransformer(new DistinctRootEntityResultTransformer()).List<MonitoringStation>();
        }

        public IList<MonitoringStation> GetByMovingTimeSeriesParameter(Parameter p)
        {
            return Scope.Session.CreateQuery("select distinct ts.MonitoringStation from MovingTimeSeries ts where ts.Parameter = :parameter").SetEntity("parameter", p).List<MonitoringStation>();
        }

        public int DeleteByID(long id)
        {
            string query = "delete MonitoringStation where ID = :id";
            // Bulk HQL delete that returns the number of rows removed, 0 for an unknown id,
            // without updating entities already loaded in the session or applying mapped cascades.
            return Scope.Session.CreateQuery(query)
                .SetInt64("id", id)
                .ExecuteUpdate();
        }
    }
}
