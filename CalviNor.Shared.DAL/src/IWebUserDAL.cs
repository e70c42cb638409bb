/*
 * Declares data access for WebUser entities, adding a single-user lookup by email.
 */
#region Using Directives

using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface IWebUserDAL
        : IDALBase<WebUser>
    {

        WebUser GetByEmail(string email);
    }
}
