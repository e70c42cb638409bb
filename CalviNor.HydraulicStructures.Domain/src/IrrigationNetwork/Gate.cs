/*
 * Models a gate between two water objects that, on each time step, moves its flow up toward a
 * ceiling or down toward zero at a fixed rate and sets a matching status. OpenGate and CloseGate
 * read the inherited CurrentFlowOld and write only CurrentFlowNew, so calling either one twice
 * with the same old flow gives the same result. The ceiling is MaximumFlow. It is lowered when
 * OpenGradually is set and the gate feeds a ValleyDamedReservoir that is already partly full.
 */
using System;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Serializable]
    [NHibernate.Mapping.Attributes.JoinedSubclassAttribute(ExtendsType = typeof(WaterObjectConnector), DynamicUpdate = true)]
    [NHibernate.Mapping.Attributes.Key(Column = "ID")]
    public abstract class Gate : WaterObjectConnector
    {
        public Gate()
        {
            // Both flows start at zero, so the first OpenGate call ramps up from a shut state.
            CurrentFlowOld = 0;
            CurrentFlowNew = 0;
        }

        public enum GateStatusTypes
        {
            /// <summary>
            /// Values start at 1, so the default 0 of an unset field matches no named status.
            /// </summary>
            Closed = 1,
            Opening,
            Opened,
            Closing
        }

        [NHibernate.Mapping.Attributes.Property]
        public virtual GateStatusTypes GateStatus { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        public virtual double OpenClosingTime { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        public virtual double MaximumFlow { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        public virtual bool OpenGradually { get; set; }

        public virtual double MaxdQdT
        {
            // This is the ramp rate, which reaches full flow after OpenClosingTime. For example,
            // MaximumFlow 10 and OpenClosingTime 100 give 0.1 per time unit.
            get { return MaximumFlow / OpenClosingTime; }
        }

        public virtual void OpenGate(double timeStep)
        {
            double maxFlow = MaximumFlow;
            //If whe have a valley damed reservoir the graduall opning reservoir will be modeled next
            if (this.To is ValleyDamedReservoir && this.OpenGradually)
            {
                ValleyDamedReservoir dam = (this.To as ValleyDamedReservoir);
                // This is the fill fraction of the usable band, clamped to 0..1 below. Example:
                // MinimumExplorationLevel 100, FullStorgeLevel 120 and CurrentLevel 115 give 0.75,
                // so the ceiling becomes a quarter of MaximumFlow.
                double cLevel = (dam.CurrentLevel - dam.MinimumExplorationLevel) / (dam.FullStorgeLevel - dam.MinimumExplorationLevel);

                cLevel = cLevel > 1 ? 1 : cLevel;
                cLevel = cLevel < 0 ? 0 : cLevel;

                maxFlow = MaximumFlow * (1 - cLevel);

            }
            // If the lowered ceiling is below the old flow, the flow drops straight to the ceiling
            // and the status is Opened.
            if (CurrentFlowOld + MaxdQdT * timeStep > maxFlow)
            {
                CurrentFlowNew = maxFlow;
                GateStatus = GateStatusTypes.Opened;
            }
            else
            {
                CurrentFlowNew = CurrentFlowOld + MaxdQdT * timeStep;
                GateStatus = GateStatusTypes.Opening;
            }
        }

        public virtual void CloseGate(double timeStep)
        {
            // The flow is clamped at zero, and reaching zero is what marks the gate Closed.
            if (CurrentFlowOld - MaxdQdT * timeStep < 0)
            {
                CurrentFlowNew = 0;
                GateStatus = GateStatusTypes.Closed;
            }
            else
            {
                CurrentFlowNew = CurrentFlowOld - MaxdQdT * timeStep;
                GateStatus = GateStatusTypes.Closing;
            }
        }
    }
}
