/*
 * Gives ActionServer entities data access over a session scope, adding no queries of its own.
 */
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class ActionServerDAL : DALBase<ActionServer>, IActionServerDAL
    {
        public ActionServerDAL(ISessionScope sc)
            : base(sc) { }
    }
}
