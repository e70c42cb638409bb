/*
 * Gives OnlineDemoFile entities data access over a session scope, adding no queries of its own.
 */
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class OnlineDemoFileDal : DALBase<OnlineDemoFile>, IOnlineDemoFileDal
    {
        public OnlineDemoFileDal(ISessionScope sc)
            : base(sc) { }
    }
}
