/*
 * Maps a gate subtype that joins its Gate base row by the ID key and starts every new instance in
 * the Closed status.
 */
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [JoinedSubclass(ExtendsType = typeof(Gate), DynamicUpdate = true)]
    [Key(Column = "ID")]
    public class AutomaticGate : Gate
    {
        public AutomaticGate()
        {
            GateStatus = GateStatusTypes.Closed;
        }
    }
}
