/*
 * Gives RecentFile entities data access over a session scope, with no added queries.
 */
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class RecentFileDAL : DALBase<RecentFile>, IRecentFileDAL
    {
        public RecentFileDAL(ISessionScope sc)
            : base(sc) { }
    }
}
