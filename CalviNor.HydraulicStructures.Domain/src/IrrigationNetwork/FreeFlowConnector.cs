/*
 * A WaterObjectConnector that adds only a maximum flow and has no mapping attributes.
 */
namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    public class FreeFlowConnector : WaterObjectConnector
    {
        public virtual double MaximumFlow { get; set; }

        public FreeFlowConnector()
        {
        }
    }
}
