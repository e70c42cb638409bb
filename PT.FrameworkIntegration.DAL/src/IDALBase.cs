using System.Collections.Generic;
using System.Linq;

namespace PT.FrameworkIntegration.DAL
{
    /// <summary>
    /// Interface para la clase de DALBase, contiene todos los metodos que tiene que implementar todas las clases del DAL.
    /// </summary>
    public interface IDALBase<ObjectType>
    {
        /// <summary>
        /// Provee el scope de la capa de persistencia
        /// Todas las clases que usen la capa de peristencia, deberian usar un ISessionScope
        /// </summary>
        ISessionScope Scope { get; }
        /// <summary>
        /// Returns null for missing or soft-deleted rows; falls back to the stateless session when
        /// Session is null.
        /// </summary>
        ObjectType GetByID(object ID);
        ObjectType GetByID(object ID, params string[] eagerProps);
        /// <summary>
        /// Returns null rather than an empty list when the scope has no stateful Session.
        /// </summary>
        IList<ObjectType> GetAll();
        IList<ObjectType> GetAll(params string[] EagerProperties);
        IList<ObjectType> GetByExample(ObjectType example);
        IList<ObjectType> GetByExample(ObjectType example, IList<string> excludeProperties);
        /// <summary>
        /// Does not hide soft-deleted rows.
        /// </summary>
        IList<ObjectType> GetByExample(ObjectType example, IList<string> excludeProperties, bool excludeNulls, bool excludeZeros);
        /// <summary>
        /// Returns null, not an empty list, when no rows match.
        /// </summary>
        IList<ObjectType> GetAllWithCustomQuery(string queryString);
        IList<ObjectType> GetAllWithCustomQuery(string queryString, int firstRow, int maxRows);


        ///<summary>
        /// Returns a Queryable of a type. 
        /// - Solve the Problem of LINQ and LINQProvider depending on what kind of BD are you using. Has to be Implement
        /// on every project due the child does not know what kind of queryable is.
        /// <OBJECT_TYPE>
        /// </summary>
        /// <returns></returns>
        IQueryable<ObjectType> GetAllQueryable();
    }
}
