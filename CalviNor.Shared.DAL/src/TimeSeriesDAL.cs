/*
 * Implements ITimeSeriesDAL with NHibernate and runs every query through the session exposed by
 * Scope. Lookups use either HQL strings or criteria queries. The date-bounded lookups join each
 * series to its Values and then collapse duplicate rows, and some list methods sort in memory
 * after the query returns. A null ModelDomainName marks a measured series and a non-null one marks
 * a modelled series. The deletions are HQL bulk statements.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Type;

using PT.FrameworkIntegration.DAL;

using CalviNor.Shared.Domain;


#endregion

namespace CalviNor.Shared.DAL
{
    public class TimeSeriesDAL 
        : DALBase<TimeSeries>, ITimeSeriesDAL
    {
        public TimeSeriesDAL(ISessionScope sc)
            : base(sc)
        {
        }


        #region ITimeSeriesDAL Members

        /// <summary>
        /// SetEntity binds the parameter, so HQL compares it by the entity's identifier.
        /// </summary>
        public IList<TimeSeries> GetByParameter(Parameter Parameter)
        {
 		     return Scope.Session.CreateQuery("from TimeSeries TS where TS.Parameter = :Parameter")
                                .SetEntity("Parameter", Parameter)
			                    .List<TimeSeries>();
        }

        public IList<TimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, TimeSeries.TimeSeriesTypes type, DateTime startDate, DateTime endDate)
        {
            // CreateAlias inner-joins each series to its Values, so a series is returned only if
            // at least one value has an Instant between startDate and endDate, with both ends
            // included. The join gives one row per matching value: a series with three values in
            // range comes back three times, and DistinctRootEntityResultTransformer reduces that
            // to one in memory.
            return Scope.Session.CreateCriteria(typeof(TimeSeries)).CreateAlias("Values", "tsv")
                .Add(Restrictions.Eq("Parameter", parameter))               
                .Add(Restrictions.Eq("MonitoringStation", ms))
                .Add(Restrictions.Eq("TimeSeriesType", type))
                .Add(Restrictions.Between("tsv.Instant", startDate, endDate))
                .SetResultTransformer(new DistinctRootEntityResultTransformer())
                .List<TimeSeries>();
        }

        /// <summary>
        /// Uses the same join and de-duplication as the overload above, but without the
        /// TimeSeriesType filter, so series of every type match.
        /// </summary>
        public IList<TimeSeries> GetByParameterMonitoringStationAndDate(Parameter parameter, MonitoringStation ms, DateTime startDate, DateTime endDate)
        {
            return Scope.Session.CreateCriteria(typeof(TimeSeries)).CreateAlias("Values", "tsv")
                .Add(Restrictions.Eq("Parameter", parameter))
                .Add(Restrictions.Eq("MonitoringStation", ms))
                .Add(Restrictions.Between("tsv.Instant", startDate, endDate))
                .SetResultTransformer(new DistinctRootEntityResultTransformer())
                .List<TimeSeries>();
        }


        /// <summary>
        /// UniqueResult returns null when no series matches and throws if more than one does.
        /// </summary>
        public TimeSeries GetByParameterMonitoringStationAndType(Parameter parameter, MonitoringStation ms, TimeSeries.TimeSeriesTypes type)
        {
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.Eq("Parameter", parameter))
                .Add(Restrictions.Eq("MonitoringStation", ms))
                .Add(Restrictions.Eq("TimeSeriesType", type))
                .UniqueResult<TimeSeries>();

        }

        /// <summary>
        /// Matches the parameter on DisplayName, not Name, and the station on Name, through the two
        /// aliases. TimeSeries.GetTypesValue turns the type string into the enum value before the
        /// comparison. The single-result rule above applies here too.
        /// </summary>
        public TimeSeries GetByParameterNameMonitoringStationNameAndTypeName(string parameter, string ms, string type)
        {
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .CreateAlias("Parameter","param")
                .CreateAlias("MonitoringStation","mstation")
                .Add(Restrictions.Eq("param.DisplayName", parameter))
                .Add(Restrictions.Eq("mstation.Name", ms))
                .Add(Restrictions.Eq("TimeSeriesType", TimeSeries.GetTypesValue(type)))
                .UniqueResult<TimeSeries>();

        }

        /// <summary>
        /// Same as the string-type variant, except that the caller passes the enum directly.
        /// </summary>
        public TimeSeries GetByParameterNameMonitoringStationNameAndType(string parameter, string ms, TimeSeries.TimeSeriesTypes type)
        {
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .CreateAlias("Parameter", "param")
                .CreateAlias("MonitoringStation", "mstation")
                .Add(Restrictions.Eq("param.DisplayName", parameter))
                .Add(Restrictions.Eq("mstation.Name", ms))
                .Add(Restrictions.Eq("TimeSeriesType", type))
                .UniqueResult<TimeSeries>();

        }

        /// <summary>
        /// The exact equality on ModelDomainName never matches a SQL NULL, so series without a
        /// domain are reached through GetMeasured instead.
        /// </summary>
        public IList<TimeSeries> GetByParameterAndModelDomain(Parameter parameter, string modelDomainName)
        {
            return Scope.Session.CreateQuery("from TimeSeries TS where TS.Parameter = :Parameter and TS.ModelDomainName = :ModelDomainName")
                                .SetEntity("Parameter", parameter)
                                .SetString("ModelDomainName", modelDomainName)
                                .List<TimeSeries>();
        }

        public IList<TimeSeries> GetByMonitoringStationAndModelDomain(MonitoringStation monitoringStation, string modelDomainName)
        {
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.Eq("MonitoringStation", monitoringStation))
                .Add(Restrictions.Eq("ModelDomainName", modelDomainName))
                .List<TimeSeries>();
        }
        /// <summary>
        /// Get's the Measured TimeSeries
        /// </summary>
        public IList<TimeSeries> GetMeasured()
        {
            // Measured series are those with no ModelDomainName, and no ordering is applied.
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.IsNull("ModelDomainName"))
                .List<TimeSeries>();
        }

        /// <summary>
        /// Get's the Measured TimeSeries by parameter
        /// </summary>
        public IList<TimeSeries> GetMeasuredByParameter(Parameter p)
        {
            var result = Scope.Session.CreateCriteria(typeof(TimeSeries))
                                    .Add(Restrictions.IsNull("ModelDomainName"))
                                    .Add(Restrictions.Eq("Parameter", p))
                                    .List<TimeSeries>();

            // Sorts by NameWithoutParameter only when there are two or more results; otherwise the
            // list from NHibernate is returned as it is. OrderBy is stable, so equal names keep
            // their query order.
            if (result.Count > 1)
                result = result.OrderBy(ts => ts.NameWithoutParameter).ToList();
            return result;
        }

        /// <summary>
        /// Get's the Modelled TimeSeries
        /// </summary>
        public IList<TimeSeries> GetModelled()
        {
            // Counterpart of GetMeasured: any series with a non-null ModelDomainName counts as
            // modelled.
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.IsNotNull("ModelDomainName"))
                .List<TimeSeries>();
        }

        /// <summary>
        /// Get's the Modelled TimeSeries by parameter and model domain name
        /// </summary>
        /// <returns>IList<TimeSeries></returns>
        public IList<TimeSeries> GetModelledByParameterAndModelDomain(Parameter p, string modelDomainName)
        {
            var result = Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.Eq("Parameter", p))
                .Add(Restrictions.Eq("ModelDomainName", modelDomainName))
                .List<TimeSeries>();

            // Sorts by Name in memory when more than one series comes back, unlike
            // GetMeasuredByParameter, which sorts by NameWithoutParameter.
            if (result.Count > 1)
                result = result.OrderBy(ts => ts.Name).ToList();
            return result;
        }

        public IList<TimeSeries> GetModelledByModelDomain(string modelDomainName)
        {
            var result = Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.Eq("ModelDomainName", modelDomainName))
                .List<TimeSeries>();

            // Uses the same in-memory sort as above, across every parameter in the domain.
            if (result.Count > 1)
                result = result.OrderBy(ts => ts.Name).ToList();
            return result;
        }

        public IList<string> GetModelDomainNames()
        {
            // The distinct select runs in the database and includes null for measured series. The
            // Where clause then drops null and empty names in memory. For domains A, null and B,
            // the result is A and B, in whatever order the database returned them.
            return Scope.Session.CreateQuery("select distinct TS.ModelDomainName from TimeSeries TS")
                .List<string>()
                .Where(s => !string.IsNullOrEmpty(s)).ToList();
        }

        /// <summary>
        /// Get all the timeseries joining them to their monitoring stations
        /// </summary>
        /// <returns>IList<TimeSeries></returns>
        public IList<TimeSeries> GetAllWithStationName()
        {
            // join fetch loads each MonitoringStation in the same query, so reading it later costs
            // no extra query. Because it is an inner join, series without a station are left out.
            string queryString = "from TimeSeries TS join fetch TS.MonitoringStation";

            return Scope.Session.CreateQuery(queryString)
                                .List<TimeSeries>();
        }

        public IList<TimeSeries> GetByMonitoringStation(MonitoringStation ms)
        {
            return Scope.Session.CreateCriteria(typeof(TimeSeries))
                .Add(Restrictions.Eq("MonitoringStation", ms))
                .List<TimeSeries>();
        }

        public int DeleteByMonitoringStation(MonitoringStation monitoringStation)
        {
            // A bulk HQL delete goes straight to the database: it loads no entities, fires no
            // cascades and does not change TimeSeries objects already in the session.
            // ExecuteUpdate returns the number of affected rows.
            string queryString = "delete TimeSeries where MonitoringStation = :MonitoringStation";
            return Scope.Session.CreateQuery(queryString)
                                .SetEntity("MonitoringStation", monitoringStation)
                                .ExecuteUpdate();
        }

        public int DeleteByID(long id)
        {
            // Deletes by identifier without loading the entity, and returns 0 when no row has that
            // ID.
            string queryString = "delete TimeSeries where ID = :id";
            return Scope.Session.CreateQuery(queryString)
                                .SetInt64("id", id)
                                .ExecuteUpdate();
        }

        public int DeleteBeforeInstant(DateTime instant)
        {
            // The comparison is strict. With instant at midnight, a series stamped one minute
            // earlier is deleted, while one stamped exactly at midnight is kept. A null
            // DataSetInstant never matches.
            string queryString = "delete TimeSeries where DataSetInstant < :instant";
            return Scope.Session.CreateQuery(queryString)
                                .SetDateTime("instant", instant)
                                .ExecuteUpdate();
        }

        #endregion
    }
}
