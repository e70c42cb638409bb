/*
 * Data access for WebUser records, adding a single-user lookup by email.
 */
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.DAL
{
    public interface IWebUserDAL : IDALBase<WebUser>
    {
        WebUser GetByEmail(string email);
    }
}
