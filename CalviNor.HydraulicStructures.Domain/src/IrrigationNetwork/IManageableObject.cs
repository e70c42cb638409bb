/*
 * Declares start and stop LogicalTest conditions and optimization results; Turbine implements it
 * with flow in m³/s and level in m.
 */
using CalviNor.LogicalTests.Domain;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    public interface IManageableObject
    {
        LogicalTest StartOperationCondition { get; set; }
        LogicalTest StopOperationCondition { get; set; }

        bool IsOptimized { get; set; }
        double OptimizedFlow { get; set; }
        double OptimizedLevel { get; set; }
    }
}
