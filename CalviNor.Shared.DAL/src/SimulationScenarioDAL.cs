/*
 * Finds a SimulationScenario by exact Name through the scope's NHibernate session, returning null
 * when none matches and throwing if several match.
 */
using NHibernate.Criterion;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class SimulationScenarioDAL : DALBase<SimulationScenario>, ISimulationScenarioDAL
    {
        public SimulationScenarioDAL(ISessionScope sc) : base(sc) { }

        public SimulationScenario GetByName(string name)
        {
            return Scope.Session.CreateCriteria(typeof(SimulationScenario))
                .Add(Restrictions.Eq("Name", name)).UniqueResult<SimulationScenario>();
        }
    }
}
