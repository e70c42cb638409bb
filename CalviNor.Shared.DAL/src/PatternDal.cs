/*
 * Gives Pattern entities data access over a session scope, with no added queries.
 */
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class PatternDal : DALBase<Pattern>, IPatternDal
    {
        public PatternDal(ISessionScope sc)
            : base(sc) { }
    }
}
