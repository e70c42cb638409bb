/*
 * Joined-subclass entity extending WaterConsumer, classified by a GenericConsumerTypes value. The
 * parameterless constructor fixes WaterConsumerType to GenericConsumer, and the two-argument
 * constructor chains to it before setting the name and description.
 */
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [JoinedSubclass(ExtendsType = typeof(WaterConsumer), DynamicUpdate = true), Key(Column = "ID")]
    public class GenericWaterConsumer : WaterConsumer
    {
        public enum GenericConsumerTypes
        {
            IndustrialConsumer = 1,
            DomesticConsumer = 2,
            AgricultureConsumer = 3,
            OtherConsumer = 99
        }

        [Property]
        public virtual GenericConsumerTypes GenericConsumerType { get; set; }

        public GenericWaterConsumer()
        {
            this.WaterConsumerType = WaterConsumerTypes.GenericConsumer;
        }

        public GenericWaterConsumer(string name, string description)
            : this()
        {
            this.Name = name;
            this.Description = description;
        }
    }
}
