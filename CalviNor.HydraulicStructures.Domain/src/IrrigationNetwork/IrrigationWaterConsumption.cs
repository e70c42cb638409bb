/*
 * Describes one agricultural water demand by block, sub-block, culture and irrigation method, with
 * its area and percentage figures. Equals and GetHashCode both use exactly these four strings,
 * which lets instances act as keys in dictionaries and sets. The constructor marks the consumer
 * type as agriculture.
 */
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    /// <summary>
    /// Water consumption that is basucaly directed to irrigation.
    /// At the moment it is for agri agricultural consumption but it might change in the future.
    /// </summary>
    public class IrrigationWaterConsumption : WaterConsumer
    {
        public string BlockName { get; set; }
        public string SubBlockName { get; set; }

        public string CultureName{ get; set; }
        public string IrrigationMethod { get; set; }
        public double AreaInHa { get; set; }
        public double AreaFactor { get; set; }

        public double PercentageTheoreticIrrigation { get; set; }
        public double PercentageObservedIrrigation { get; set; }
        public double PercentageSelfSources { get; set; }
        public double DistributionLossPercentage { get; set; }


        public IrrigationWaterConsumption()
        {
            WaterConsumerType = WaterConsumerTypes.AgricultureConsumer;
            
        }
        public override bool Equals(object obj)
        {
            // The area and percentage values are ignored, and two null strings in the same
            // position count as equal.
            if (obj is IrrigationWaterConsumption && ((IrrigationWaterConsumption)obj).BlockName==this.BlockName && ((IrrigationWaterConsumption)obj).SubBlockName == this.SubBlockName && ((IrrigationWaterConsumption)obj).IrrigationMethod==this.IrrigationMethod && ((IrrigationWaterConsumption)obj).CultureName==this.CultureName)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap around instead of throwing when checked
            // arithmetic is on.
            unchecked
            {
                int hash = 17;
                // A null field adds 0, which matches Equals treating nulls as equal; the fields
                // are folded in the same way with 17 as the seed and 23 as the multiplier.
                hash = hash * 23 + (BlockName != null ? BlockName.GetHashCode() : 0);
                hash = hash * 23 + (SubBlockName != null ? SubBlockName.GetHashCode() : 0);
                hash = hash * 23 + (IrrigationMethod != null ? IrrigationMethod.GetHashCode() : 0);
                hash = hash * 23 + (CultureName != null ? CultureName.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
