/*
 * Reads, deletes and counts TimeSeriesValue rows through the NHibernate session of the scope given
 * to the constructor. Lists come back ordered by Instant ascending. Single-value lookups use
 * UniqueResult, and SetMaxResults(1) is added where many rows could match. Deletes are bulk HQL
 * statements that return the number of rows removed. Counts split values by their series'
 * ModelDomainName: null marks a measured series, non-null a modelled one.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

using PT.FrameworkIntegration.DAL;

using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    /// <summary>
    /// Repository for TimeSeriesValue rows; range queries include both ends and return values
    /// ordered by Instant.
    /// </summary>
    public class TimeSeriesValueDAL : DALBase<TimeSeriesValue>, ITimeSeriesValueDAL
    {
        /// <summary>
        /// No session is kept here: each method reads Scope.Session when it runs, so every query
        /// goes to whatever session the scope holds at that moment.
        /// </summary>
        public TimeSeriesValueDAL(ISessionScope sc)
            : base(sc)
        {
        }


        #region ITimeSeriesValueDAL Members

        /// <summary>
        /// Both bounds are inclusive: a value exactly at StartDate or EndDate is returned.
        /// </summary>
        public IList<TimeSeriesValue> GetByStartDateAndEndDate(TimeSeries TimeSeries, DateTime StartDate, DateTime EndDate)
        {
           // If StartDate is later than EndDate, no Instant can satisfy both bounds, and the
           // result is an empty list rather than an error.
           return Scope.Session.CreateQuery(
               "from TimeSeriesValue TSV where TSV.TimeSeries = :TimeSeries and TSV.Instant >= :StartDate and TSV.Instant <= :EndDate order by TSV.Instant")
                                .SetEntity("TimeSeries", TimeSeries)
                                .SetDateTime("StartDate", StartDate)
                                .SetDateTime("EndDate", EndDate)
                                .List<TimeSeriesValue>();
        }

        /// <summary>
        /// Filters by station and parameter ids across all of their series, so measured and
        /// modelled values can be mixed in the result.
        /// </summary>
        public IList<TimeSeriesValue> GetByStartDateAndEndDate(long StationID, long ParameterID, DateTime StartDate, DateTime EndDate)
        {
            // The ids are bound as plain longs and reached through implicit joins on TimeSeries,
            // so the caller needs no loaded station or parameter entities. Values from different
            // series that share an Instant sit next to each other, in no set order.
            return Scope.Session.CreateQuery(
                "from TimeSeriesValue TSV where TSV.TimeSeries.MonitoringStation.ID = :StationID and TSV.TimeSeries.Parameter.ID =:ParameterID and TSV.Instant >= :StartDate and TSV.Instant <= :EndDate order by TSV.Instant")
                .SetInt64("StationID", StationID)
                .SetInt64("ParameterID", ParameterID)
                                .SetDateTime("StartDate", StartDate)
                                .SetDateTime("EndDate", EndDate)
                                .List<TimeSeriesValue>();
        }

        /// <summary>
        /// Returns the nearest value at or before Instant when Before is true, or at or after it
        /// otherwise; null if there is none on that side.
        /// </summary>
        public TimeSeriesValue GetTimeSeriesValue(TimeSeries TimeSeries, DateTime Instant, bool Before)
        {
            string queryString;
            // Before picks both the comparison and the sort direction, so the first row is always
            // the one closest to Instant on the chosen side. With values at 10:00, 11:00 and
            // 12:00, Instant 11:30 gives 11:00 when Before is true and 12:00 when it is false.
            // Instant 11:00 gives 11:00 either way.
            if (Before)
            {
                queryString = "from TimeSeriesValue TSV where TSV.TimeSeries = :TimeSeries and TSV.Instant <= :Instant order by TSV.Instant desc";
            }
            else
            {
                queryString = "from TimeSeriesValue TSV where TSV.TimeSeries = :TimeSeries and TSV.Instant >= :Instant order by TSV.Instant asc";
            }

            // SetMaxResults(1) keeps UniqueResult from throwing when several values lie on the
            // chosen side.
            return Scope.Session.CreateQuery(queryString)
                                .SetEntity("TimeSeries", TimeSeries)
                                .SetDateTime("Instant", Instant)
                                .SetMaxResults(1)
                                .UniqueResult<TimeSeriesValue>();
        }

        /// <summary>
        /// Exact match on Instant; UniqueResult throws if the series holds two values with the same
        /// instant.
        /// </summary>
        public TimeSeriesValue GetTimeSeriesValueByTimeSeriesAndDate(TimeSeries TimeSeries, DateTime date)
        {
            // Restrictions.Eq needs an exact match, including the time part, so an Instant one
            // second off returns null.
            return Scope.Session.CreateCriteria(typeof(TimeSeriesValue))
                .Add(Restrictions.Eq("TimeSeries", TimeSeries))
                .Add(Restrictions.Eq("Instant", date))
                .AddOrder(Order.Asc("Instant"))
                .UniqueResult<TimeSeriesValue>();
        }

        public IList<TimeSeriesValue> GetByTimeSeries(TimeSeries TimeSeries)
        {
            // Every value of the series comes back, oldest first; a series with no values gives an
            // empty list.
            return Scope.Session.CreateCriteria(typeof(TimeSeriesValue))
                .Add(Restrictions.Eq("TimeSeries", TimeSeries))
                .AddOrder(Order.Asc("Instant"))
                .List<TimeSeriesValue>();
        }

        /// <summary>
        /// Retorna el value correspondiente a la última instancia de tiempo
        /// </summary>
        public TimeSeriesValue GetMaxDate()
        {
          // The search covers every series, not one, so this is the latest value in the whole
          // table; null when the table is empty.
          return Scope.Session.CreateCriteria(typeof(TimeSeriesValue))
               .AddOrder(Order.Desc("Instant"))
               .SetMaxResults(1)
               .UniqueResult<TimeSeriesValue>();
        }

        /// <summary>
        /// Retorna el value correspondiente a la primera instancia de tiempo
        /// </summary>
        public TimeSeriesValue GetMinDate()
        {
            // As with GetMaxDate, this covers all series, giving the earliest value overall, or
            // null when there are none.
            return Scope.Session.CreateCriteria(typeof(TimeSeriesValue))
                 .AddOrder(Order.Asc("Instant"))
                 .SetMaxResults(1)
                 .UniqueResult<TimeSeriesValue>();
        }

        public IList<TimeSeriesValue> GetByParameter(Parameter parameter)
        {
            // The parameter filter joins through the owning series, so values from every station
            // and every series type with that parameter are merged into one time-ordered list.
            return Scope.Session.CreateQuery("from TimeSeriesValue TSV where TSV.TimeSeries.Parameter = :Parameter order by TSV.Instant")
                .SetEntity("Parameter", parameter)
                .List<TimeSeriesValue>();
        }

        public IList<TimeSeriesValue> GetByParameterStartEndDate(Parameter parameter, DateTime StartDate, DateTime EndDate)
        {
            // Same join as GetByParameter, with inclusive bounds on Instant.
            return Scope.Session.CreateQuery("from TimeSeriesValue TSV where TSV.TimeSeries.Parameter = :Parameter and TSV.Instant >= :StartDate and TSV.Instant <= :EndDate order by TSV.Instant")
                .SetEntity("Parameter", parameter)
                .SetDateTime("StartDate", StartDate)
                .SetDateTime("EndDate", EndDate)
                .List<TimeSeriesValue>();
        }

        public IList<TimeSeriesValue> GetByMonitoringStationStartDateAndEndDate(MonitoringStation MonitoringStation, DateTime StartDate, DateTime EndDate)
        {
            // Matches through each value's series, so all series of the station, measured and
            // modelled, are included.
            return Scope.Session.CreateQuery("from TimeSeriesValue TSV where TSV.TimeSeries.MonitoringStation = :MonitoringStation and TSV.Instant >= :StartDate and TSV.Instant <= :EndDate order by TSV.Instant")
                .SetEntity("MonitoringStation", MonitoringStation)
                .SetDateTime("StartDate", StartDate)
                .SetDateTime("EndDate", EndDate)
                .List<TimeSeriesValue>();
        }

        public IList<TimeSeriesValue> GetByMonitoringStation(MonitoringStation MonitoringStation)
        {
            // Returns all values of all the station's series with no date limit, which can be a
            // large list.
            return Scope.Session.CreateQuery("from TimeSeriesValue TSV where TSV.TimeSeries.MonitoringStation = :MonitoringStation order by TSV.Instant")
                .SetEntity("MonitoringStation", MonitoringStation)
                .List<TimeSeriesValue>();
        }

        public IList<TimeSeriesValue> GetByStartDateAndEndDate(DateTime StartDate, DateTime EndDate)
        {
            // No series, station or parameter filter: every value in the table within the
            // inclusive range is returned.
            return Scope.Session.CreateQuery("from TimeSeriesValue TSV where TSV.Instant >= :StartDate and TSV.Instant <= :EndDate order by TSV.Instant")
                .SetDateTime("StartDate", StartDate)
                .SetDateTime("EndDate", EndDate)
                .List<TimeSeriesValue>();
        }

        public int DeleteByTimeSeries(TimeSeries timeSeries)
        {
            // The bulk delete removes only the value rows. The TimeSeries row remains, and value
            // objects already loaded in the session are not updated.
            string queryString = "delete TimeSeriesValue where TimeSeries = :TimeSeries";
            return Scope.Session.CreateQuery(queryString)
                                .SetEntity("TimeSeries", timeSeries)
                                .ExecuteUpdate();
        }

        /// <summary>
        /// Bulk delete through the series path; it skips cascades and the session cache.
        /// </summary>
        public int DeleteByMonitoringStation(MonitoringStation monitoringStation)
        {
            // The subquery gathers the ids of the station's series, and only their values are
            // removed. The series rows stay; TimeSeriesDAL.DeleteByMonitoringStation removes those
            // in a separate call.
            string queryString = "delete TimeSeriesValue where TimeSeries.id in (select TS.id from TimeSeries TS where TS.MonitoringStation = :MonitoringStation)";
            return Scope.Session.CreateQuery(queryString)
                                .SetEntity("MonitoringStation", monitoringStation)
                                .ExecuteUpdate();
        }

        /// <summary>
        /// Strictly before: values at exactly the instant are kept.
        /// </summary>
        public int DeleteBeforeInstant(DateTime instant)
        {
            string queryString = "delete TimeSeriesValue where Instant < :instant";
            return Scope.Session.CreateQuery(queryString)
                                .SetDateTime("instant", instant)
                                .ExecuteUpdate();
        }

        public int DeleteByTimeSeriesBeforeInstant(TimeSeries timeSeries, DateTime instant)
        {
            // Limited to one series and strictly before the instant: with instant 12:00, a value
            // at 11:59 is deleted and one at 12:00 is kept.
            string queryString = "delete TimeSeriesValue where TimeSeries = :TimeSeries and Instant < :instant";
            return Scope.Session.CreateQuery(queryString)
                                .SetEntity("TimeSeries", timeSeries)
                                .SetDateTime("instant", instant)
                                .ExecuteUpdate();
        }

        public long CountByModelDomain(string modelDomainName)
        {
            // An equality test never matches a null domain name, so measured values are never
            // counted here. count(*) yields 0, not null, when nothing matches.
            string queryString = "select count(*) from TimeSeriesValue TSV where TSV.TimeSeries.ModelDomainName = :modelDomainName";
            return Scope.Session.CreateQuery(queryString)
                                .SetParameter("modelDomainName", modelDomainName)
                                .UniqueResult<long>();
        }

        /// <summary>
        /// Counts only values of modelled series, those with a model domain name.
        /// </summary>
        public long CountModelledByMonitoringStations(MonitoringStation monitoringStation)
        {
            string queryString = "select count(*) from TimeSeriesValue TSV where TSV.TimeSeries.ModelDomainName is not null and TSV.TimeSeries.MonitoringStation = :MonitoringStation";
            return Scope.Session.CreateQuery(queryString)
                                .SetParameter("MonitoringStation", monitoringStation)
                                .UniqueResult<long>();
        }

        /// <summary>
        /// Counts only values of measured series, those without a model domain name.
        /// </summary>
        public long CountMeasuredByMonitoringStations(MonitoringStation monitoringStation)
        {
            // Each series either has a null ModelDomainName or does not, so this count plus
            // CountModelledByMonitoringStations gives every value of the station.
            string queryString = "select count(*) from TimeSeriesValue TSV where TSV.TimeSeries.ModelDomainName is null and TSV.TimeSeries.MonitoringStation = :MonitoringStation";
            return Scope.Session.CreateQuery(queryString)
                                .SetParameter("MonitoringStation", monitoringStation)
                                .UniqueResult<long>();
        }

        #endregion
    }
}
