/*
 * Reads and deletes MovingTimeSeriesValue rows through the scope's NHibernate session, by series,
 * by time window, by nearest instant, or across every series of a monitoring station. Single-value
 * lookups sort by DateTime and take the first row, so they return the nearest or extreme value, or
 * null. Deletes are bulk HQL statements that return the number of rows removed and leave entities
 * already loaded in the session untouched.
 */
using System;
using System.Collections.Generic;
using NHibernate.Criterion;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class MovingTimeSeriesValueDAL : DALBase<MovingTimeSeriesValue>, IMovingTimeSeriesValueDAL
    {
        public MovingTimeSeriesValueDAL(ISessionScope sc)
            : base(sc) { }

        public IList<MovingTimeSeriesValue> GetByStartDateAndEndDate(MovingTimeSeries MovingTimeSeries, DateTime StartDate, DateTime EndDate)
        {
            // Both bounds are inclusive and results run oldest first; a StartDate later than
            // EndDate gives an empty list.
            string query = "from MovingTimeSeriesValue TSV where TSV.MovingTimeSeries = :MovingTimeSeries and TSV.DateTime >= :StartDate and TSV.DateTime <= :EndDate order by TSV.DateTime";
            return Scope.Session.CreateQuery(query)                .SetEntity("MovingTimeSeries", MovingTimeSeries)
                .SetDateTime("StartDate", StartDate)
                .SetDateTime("EndDate", EndDate).List<MovingTimeSeriesValue>();
        }

        public MovingTimeSeriesValue GetMovingTimeSeriesValue(MovingTimeSeries MovingTimeSeries, DateTime Instant, bool Before)
        {
            string query;

            // Before picks the latest value at or before Instant, otherwise the earliest at or
            // after it; a value exactly at Instant wins in both cases. For values at 10:00 and
            // 10:30 and Instant 10:15, Before true gives 10:00 and false gives 10:30.
            if (Before)
                query = "from MovingTimeSeriesValue TSV where TSV.MovingTimeSeries = :MovingTimeSeries and TSV.DateTime <= :Instant order by TSV.DateTime desc";
            else
                query = "from MovingTimeSeriesValue TSV where TSV.MovingTimeSeries = :MovingTimeSeries and TSV.DateTime >= :Instant order by TSV.DateTime asc";

            // SetMaxResults(1) keeps UniqueResult from seeing more than one row, so the result is
            // the first in the chosen order, or null when no value lies on that side.
            return Scope.Session.CreateQuery(query)
             .SetEntity("MovingTimeSeries", MovingTimeSeries)
                .SetDateTime("Instant", Instant)
                .SetMaxResults(1).UniqueResult<MovingTimeSeriesValue>();
        }

        public IList<MovingTimeSeriesValue> GetByMovingTimeSeries(MovingTimeSeries movingTimeSeries)
        {
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeriesValue))
                .Add(Restrictions.Eq("MovingTimeSeries", movingTimeSeries))
                .AddOrder(Order.Asc("DateTime")).List<MovingTimeSeriesValue>();
        }

        /// <summary>
        /// Returns the newest value of the station's moving series, or null if it has none.
        /// </summary>
        public MovingTimeSeriesValue GetMaxDate(MonitoringStation ms)
        {
            // The alias joins each value to its series so the station filter applies across all of
            // the station's moving series together.
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeriesValue))
                .CreateAlias("MovingTimeSeries", "MTS")
                .Add(Restrictions.Eq("MTS.MonitoringStation", ms))
                .AddOrder(Order.Desc("DateTime"))
                .SetMaxResults(1).UniqueResult<MovingTimeSeriesValue>();
        }

        /// <summary>
        /// Returns the oldest value of the station's moving series, or null if it has none.
        /// </summary>
        public MovingTimeSeriesValue GetMinDate(MonitoringStation ms)
        {
            return Scope.Session.CreateCriteria(typeof(MovingTimeSeriesValue))
                .CreateAlias("MovingTimeSeries", "MTS")
                .Add(Restrictions.Eq("MTS.MonitoringStation", ms))
                .AddOrder(Order.Asc("DateTime"))
                .SetMaxResults(1).UniqueResult<MovingTimeSeriesValue>();
        }

        public int DeleteByMovingTimeSeries(MovingTimeSeries timeSeries)
        {
            string query = "delete MovingTimeSeriesValue where MovingTimeSeries = :MovingTimeSeries";
            return Scope.Session.CreateQuery(query)
                .SetEntity("MovingTimeSeries", timeSeries)
                .ExecuteUpdate();
        }

        /// <summary>
        /// The series of the station are selected by a subquery in the delete statement. Run this before MovingTimeSeriesDAL.DeleteByMonitoringStation so that the
        /// parent rows still exist.
        /// </summary>
        public int DeleteByMonitoringStation(MonitoringStation monitoringStation)
        {
            string query = "delete MovingTimeSeriesValue where MovingTimeSeries.id in (select MTS.id from MovingTimeSeries MTS where MTS.MonitoringStation = :MonitoringStation)";
            return Scope.Session.CreateQuery(query)
                .SetEntity("MonitoringStation", monitoringStation)
                .ExecuteUpdate();
        }

        public int DeleteBeforeInstant(DateTime instant)
        {
            // Strict comparison, so a value whose DateTime equals instant is kept; only values are
            // matched here, whatever the Date of their series.
            string query = "delete MovingTimeSeriesValue where DateTime < :instant";
            return Scope.Session.CreateQuery(query)
                .SetDateTime("instant", instant)
                .ExecuteUpdate();
        }
    }
}
