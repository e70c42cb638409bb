using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;

namespace PT.FrameworkIntegration.DAL
{
    /// <summary>
    /// NONE adds no ordering; AddOrderCriteria returns the criteria unchanged for it.
    /// </summary>
    public enum OrderEnum
    {
        ASC = 0,
        DESC,
        NONE
    }

    /// <summary>
    /// Clase base para DAL
    /// </summary>
    public abstract class DALBase<ObjectType> : IDALBase<ObjectType>
    {
        /// <summary>
        /// Leaves Scope null, so every query method throws until a derived class sets Scope.
        /// </summary>
        public DALBase()
        {
        }

        public DALBase(ISessionScope sc)
        {
            this.Scope = sc;
        }

        /// <summary>
        /// Agrega orden a cierta propiedad a los criteria
        /// </summary>
        /// <param name="pCriteria">criteria de nhibernate</param>
        /// <param name="pOrder">Order</param>
        /// <param name="pPropertyName">Nombre de propiedad para el order</param>
        /// <returns></returns>
        public ICriteria AddOrderCriteria(ICriteria pCriteria, OrderEnum pOrder, string pPropertyName)
        {
            // Any value other than ASC or DESC, including NONE, adds no order.
            if (pOrder == OrderEnum.ASC)
            {
                pCriteria = pCriteria.AddOrder(Order.Asc(pPropertyName));
            }
            else if (pOrder == OrderEnum.DESC)
            {
                pCriteria = pCriteria.AddOrder(Order.Desc(pPropertyName));
            }
            return pCriteria;
        }


        /// <summary>
        /// Provee el scope de la capa de persistencia
        /// Todas las clases que usen la capa de peristencia, deberian usar un ISessionScope
        /// </summary>
        public ISessionScope Scope
        {
            get;
            protected set;
        }

        ///<summary>
        /// Retorna generico dependiendo del tipo de objeto que fue utilizado
        /// <OBJECT_TYPE>
        /// </summary>
        /// <param name="ID">ID del registro</param>
        /// <returns></returns>
        public ObjectType GetByID(object ID)
        {
            object entity;
            // The stateful session wins when both are set; the stateless one is used only when
            // Session is null.
            if (Scope.Session != null)
                entity = Scope.Session.Get(typeof(ObjectType), ID);
            else
                entity = Scope.StatelessSession.Get<ObjectType>(ID);

            var auditable = entity as IAuditable;

            // Soft-deleted rows are hidden after loading, so the row is still fetched and, with a
            // stateful session, stays in the session cache.
            if (auditable != null && auditable.DeletedTimestamp != null)
            {
                entity = null;
            }

            // When nothing is found or the row is soft-deleted, this is null, so ObjectType must
            // be a reference type or the cast throws.
            return (ObjectType)entity;
        }


        /// <summary>
        /// Obtiene un objeto del tipo ObjectType por su id
        /// </summary>
        /// <param name="ID">El id del objeto a obtener</param>
        /// <param name="eagerProps">Las propiedades a usar para eager fetching</param>
        /// <returns></returns>
        public ObjectType GetByID(object ID, params string[] eagerProps)
        {
            // Unlike the one-argument overload, this never falls back to the stateless session;
            // with no Session it returns default.
            if (Scope.Session != null)
            {
                // The mapped identifier property must be named "ID" for this restriction to match.
                ICriteria crit = Scope.Session.CreateCriteria(typeof(ObjectType))
                    .Add(Restrictions.Eq("ID", ID));

                // The soft-delete filter is applied in SQL here, so a deleted row yields default
                // rather than a loaded object.
                if (typeof(IAuditable).IsAssignableFrom(typeof(ObjectType)))
                {
                    crit.Add(Restrictions.IsNull("DeletedTimestamp"));
                }
                if (eagerProps.Length > 0)
                {
                    foreach (string prop in eagerProps)
                    {
                        crit.SetFetchMode(prop, FetchMode.Eager);
                    }
                }

                // Eager joins on collections repeat the root row; the distinct transformer
                // collapses them so UniqueResult does not throw on duplicates.
                return crit.SetResultTransformer(new DistinctRootEntityResultTransformer()).UniqueResult<ObjectType>();
            }
            return default(ObjectType);
        }

        /// <summary>
        /// Retorna una lista de todos los objetos de Tipo ObjectType.
        /// <OBJECT_TYPE>
        /// </summary>
        /// <returns></returns>
        public IList<ObjectType> GetAll()
        {
            if (Scope.Session != null)
            {
                if (typeof(IAuditable).IsAssignableFrom(typeof(ObjectType)))
                {
                    return Scope.Session.CreateCriteria(typeof(ObjectType))
                                .Add(Restrictions.IsNull("DeletedTimestamp"))
                                .List<ObjectType>();
                }
                return Scope.Session.CreateCriteria(typeof(ObjectType))
                    .List<ObjectType>();
            }
            // Callers get null rather than an empty list when there is no stateful session.
            return null;
        }

        /// <summary>
        /// Returns a Queryable of type of sql. 
        /// - Solve the Problem of LINQ and LINQProvider depending on what kind of BD are you using. Has to be Implement
        /// on every project due the child does not know what kind of queryable is.
        /// <OBJECT_TYPE>
        /// </summary>
        /// <returns></returns>
        public IQueryable<ObjectType> GetAllQueryable()
        {
            IQueryable<ObjectType> returnQuery = null;
            // Under SQLite the whole table is loaded and filtered in memory, soft-deleted rows
            // excluded; otherwise the LINQ query runs on the database without the DeletedTimestamp
            // filter.
            if (BDManagerBaseClass.Instance.IsSQLLite)
            {
                returnQuery = this.GetAll().AsQueryable();
            }
            else
            {
                // Needs a stateful Session; a null Session throws here.
                returnQuery = Scope.Session.Query<ObjectType>().Select(item => item);
            }
            return returnQuery;
        }


        /// <summary>
        /// Retorna una lista de todos los objetos de Tipo ObjectType.
        /// <OBJECT_TYPE>
        /// </summary>
        public IList<ObjectType> GetAll(params string[] EagerProperties)
        {
            if (Scope.Session != null)
            {
                ICriteria crit = Scope.Session.CreateCriteria(typeof(ObjectType));

                if (typeof(IAuditable).IsAssignableFrom(typeof(ObjectType)))
                {
                    crit.Add(Restrictions.IsNull("DeletedTimestamp"));
                }
                // A null array is accepted and means no eager fetching.
                if (EagerProperties != null)
                {
                    foreach (string prop in EagerProperties)
                    {
                        crit.SetFetchMode(prop, FetchMode.Eager);
                    }
                }
                // Distinct root removes the duplicate roots that eager collection joins produce.
                return crit.SetResultTransformer(new DistinctRootEntityResultTransformer()).List<ObjectType>();

            }
            return null;
        }

        public IList<ObjectType> GetByExample(ObjectType example)
        {
            return GetByExample(example, new List<string>(), true, true);
        }

        public IList<ObjectType> GetByExample(ObjectType example, IList<string> excludeProperties)
        {
            return GetByExample(example, excludeProperties, true, true);
        }

        /// <summary>
        /// Unlike GetAll, soft-deleted rows are not filtered out; add DeletedTimestamp to the
        /// example or filter afterwards.
        /// </summary>
        public IList<ObjectType> GetByExample(ObjectType example, IList<string> excludeProperties, bool excludeNulls, bool excludeZeros)
        {
            // By default nulls and zero values in the example are ignored, so an all-default
            // example matches every row.
            Example exa = Example.Create(example);

            if (excludeNulls)
                exa = exa.ExcludeNulls();

            if (excludeZeros)
                exa = exa.ExcludeZeroes();

            // excludeProperties must not be null; the two short overloads pass an empty list.
            foreach (string s in excludeProperties)
            {
                exa = exa.ExcludeProperty(s);
            }
            return Scope.Session.CreateCriteria(typeof(ObjectType))
                .Add(exa)
                .List<ObjectType>();
        }

        /// <summary>
        /// Obtiene una lista de ObjectType segun el query enviado.
        /// </summary>
        /// <param name="queryString">Query con el que se eejcutara el 'from' ej: " where Id>@ID"</param>
        /// <returns></returns>
        public IList<ObjectType> GetAllWithCustomQuery(string queryString)
        {
            // int.MinValue marks "not set", so no paging is applied.
            return GetAllWithCustomQuery(queryString, int.MinValue, int.MinValue);
        }

        /// <summary>
        /// Obtiene una lista de ObjectType con un query custom.
        /// </summary>
        /// <param name="queryString">Query con el que se eejcutara el 'from' ej: " where Id=@ID"</param>
        /// <param name="firstRow">Primera registro a solicitar startrecord = firstrow -1</param>
        /// <param name="maxRows">Max cantidad de registros a solicitar</param>
        /// <example>GetAllWithCustomQuery(queryString, 1,100);</example>
        /// <returns></returns>
        public IList<ObjectType> GetAllWithCustomQuery(string queryString, int firstRow, int maxRows)
        {
            if (queryString != null)
            {
                // The text is appended directly to "from TypeName", so it must start with a space,
                // e.g. " where ID > 5" gives "from Customer where ID > 5".
                queryString = "from " + typeof(ObjectType).Name + queryString;
            }
            else
            {
                queryString = "from " + typeof(ObjectType).Name;
            }

            ISession sess = Scope.Session;

            try
            {
                IQuery query = sess.CreateQuery(queryString);
                // firstRow is one-based and SetFirstResult is zero-based; firstRow 10 with maxRows
                // 100 skips 9 rows and returns at most 100.
                if (firstRow != int.MinValue)
                    query.SetFirstResult(firstRow - 1);
                if (maxRows != int.MinValue)
                    query.SetMaxResults(maxRows);

                IList<ObjectType> returnList = query.List<ObjectType>();

                // An empty result is returned as null, so callers must null-check rather than test
                // Count.
                if (returnList == null || returnList.Count == 0)
                    return null;

                return returnList;
            }
            catch (Exception exe)
            {
                // Any failure, including bad HQL, surfaces as DataException carrying the full
                // query text.
                throw new DataException("Could not perform Find for custom query : " + queryString, exe);
            }
        }
    }
}
