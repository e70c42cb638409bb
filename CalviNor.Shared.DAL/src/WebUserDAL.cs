/*
 * Implements the WebUser email lookup with an NHibernate criteria query on the session exposed by
 * Scope.
 */
#region Using Directives


using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public class WebUserDAL : DALBase<WebUser>, IWebUserDAL
    {
        public WebUserDAL(ISessionScope sc)
            : base(sc)
        {
        }

        /// <summary>
        /// UniqueResult returns null when no user has the address and throws if several do. The
        /// match on EMail is an equality test done by the database.
        /// </summary>
        public WebUser GetByEmail(string email)
        {
            return Scope.Session.CreateCriteria(typeof(WebUser))
                .Add(Restrictions.Eq("EMail", email))
                .UniqueResult<WebUser>();

        }
    }
}
