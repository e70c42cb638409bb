/*
 * Looks up Parameter rows through the scope's NHibernate session, singly by Name or DisplayName,
 * or as whole lists in a chosen order.
 */
using System.Collections.Generic;
using NHibernate.Criterion;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class ParameterDAL : DALBase<Parameter>, IParameterDAL
    {
        public ParameterDAL(ISessionScope sc) : base(sc) { }

        public Parameter GetByName(string Name)
        {
            // Returns null when no parameter has that name; UniqueResult throws if several do.
            return Scope.Session.CreateCriteria(typeof(Parameter))
                .Add(Restrictions.Eq("Name", Name)).UniqueResult<Parameter>();
        }

        public IList<Parameter> GetSorted()
        {
            // Orders by DisplayName, the same order GetSortByDisplayName gives through a Criteria
            // query.
            return Scope.Session.CreateQuery("from Parameter PM order by PM.DisplayName").List<Parameter>();
        }

        public IList<Parameter> GetSortByName()
        {
            return Scope.Session.CreateCriteria(typeof(Parameter)).AddOrder(Order.Asc("Name")).List<Parameter>();
        }

        public IList<Parameter> GetSortByDisplayName()
        {
            return Scope.Session.CreateCriteria(typeof(Parameter)).AddOrder(Order.Asc("DisplayName")).List<Parameter>();
        }

        public Parameter GetByDisplayName(string displayName)
        {
            // Matches the exact DisplayName; null on no match, an exception if more than one
            // parameter shares it.
            return Scope.Session.CreateCriteria(typeof(Parameter))
                .Add(Restrictions.Eq("DisplayName", displayName)).UniqueResult<Parameter>();
        }
    }
}
