/*
 * Reads and deletes MovingTimeSeries rows through the scope's NHibernate session, keyed by
 * parameter, monitoring station, date or id. The delete methods run bulk HQL statements that
 * return affected row counts and touch only MovingTimeSeries rows, so the values of the same
 * series are deleted separately through MovingTimeSeriesValueDAL.
 */
using System;
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Criterion;
using NHibernate.Transform;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class MovingTimeSeriesDAL : DALBase<MovingTimeSeries>, IMovingTimeSeriesDAL
    {
        public MovingTimeSeriesDAL(ISessionScope sc)
            : base(sc) { }

        public IList<MovingTimeSeries> GetByParameter(Parameter Parameter)
        {
            string query = "from MovingTimeSeries TS where TS.Parameter = :Parameter";
            return Scope.Session.CreateQuery(query).SetEntity("Parameter", Parameter).List<MovingTimeSeries>();
        }

        public IList<MovingTimeSeries> GetByMonitoringStation(MonitoringStation monitoringStation)
        {
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeries)).Add(Restrictions.Eq("MonitoringStation", monitoringStation)).List<MovingTimeSeries>();
        }

        public MovingTimeSeries GetByMonitoringStationAndParameter(MonitoringStation monitoringStation, Parameter parameter)
        {
            // Returns null when the station has no series for that parameter; UniqueResult throws
            // if it has more than one.
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeries))
                .Add(Restrictions.Eq("MonitoringStation", monitoringStation))
                .Add(Restrictions.Eq("Parameter", parameter)).UniqueResult<MovingTimeSeries>();
        }

        public IList<MovingTimeSeries> GetSortByName()
        {
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeries))
                .AddOrder(Order.Asc("Name")).List<MovingTimeSeries>();
        }

        public IList<MovingTimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, DateTime startDate)
        {
            // The Values alias is an inner join, so a series without any value is left out even
            // when it matches; the transformer removes the copies of each series that the join
            // produces. Date must equal startDate exactly.
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeries))
                .CreateAlias("Values", "mtsv")
                .Add(Restrictions.Eq("Parameter", parameter))
                .Add(Restrictions.Eq("MonitoringStation", ms))
                .Add(Restrictions.Eq("Date", startDate))
                .SetResultTransformer(new DistinctRootEntityResultTransformer())
                .List<MovingTimeSeries>();
        }

        public int DeleteByMonitoringStation(MonitoringStation monitoringStation)
        {
            string query = "delete MovingTimeSeries where MonitoringStation = :MonitoringStation";
            // Returns the number of series removed; entities already loaded in the session keep
            // their state.
            return Scope.Session.CreateQuery(query)
                .SetEntity("MonitoringStation", monitoringStation)
                .ExecuteUpdate();
        }

        public int DeleteByID(long id)
        {
            string query = "delete MovingTimeSeries where ID = :id";
            return Scope.Session.CreateQuery(query)
                .SetInt64("id", id)
                .ExecuteUpdate();
        }

        /// <summary>
        /// The comparison is strict. A series whose Date equals the instant is kept.
        /// </summary>
        public int DeleteBeforeInstant(DateTime instant)
        {
            string query = "delete MovingTimeSeries where Date < :instant";
            // Removes only series rows; values are matched on their own DateTime by
            // MovingTimeSeriesValueDAL.DeleteBeforeInstant.
            return Scope.Session.CreateQuery(query)
                .SetDateTime("instant", instant)
                .ExecuteUpdate();
        }

        public IList<Parameter> GetParameters()
        {
            // Lists each parameter that has at least one moving series, once.
            string query = "select distinct mts.Parameter from MovingTimeSeries mts";
            return Scope.Session.CreateQuery(query).List<Parameter>();
        }
    }
}
