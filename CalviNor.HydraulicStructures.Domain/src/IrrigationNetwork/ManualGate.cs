/*
 * Joined-subclass entity extending Gate for a manually operated gate that starts closed. It
 * carries LogicalTest start and stop conditions, without mapping attributes, and hidden
 * optimization results: a flag, a flow and a level.
 */
using CalviNor.LogicalTests.Domain;

using NHibernate.Mapping.Attributes;

using System.ComponentModel;

using Description = NHibernate.Mapping.Attributes.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [JoinedSubclass(ExtendsType = typeof(Gate), DynamicUpdate = true), Key(Column = "ID")]
    public class ManualGate : Gate, IManageableObject
    {
        public virtual LogicalTest StartOperationCondition { get; set; }

        public virtual LogicalTest StopOperationCondition { get; set; }

        [Browsable(false)]
        public virtual bool IsOptimized { get; set; }

        [Browsable(false)]
        public virtual double OptimizedFlow { get; set; }

        [Browsable(false)]
        public virtual double OptimizedLevel { get; set; }

        /// <summary>
        /// The base Gate status is overwritten to Closed for every new manual gate.
        /// </summary>
        public ManualGate()
        {
            this.GateStatus = GateStatusTypes.Closed;
        }
    }
}
