/*
 * Declares data access for SimulationScenario entities, adding a single-result lookup by name.
 */
#region Using Directives

using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface ISimulationScenarioDAL
        : IDALBase<SimulationScenario>
    {
        SimulationScenario GetByName(string Name);
    

    }
}
