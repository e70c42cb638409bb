/*
 * One flow–output pair of a Turbine, giving the generator output in kW at that flow. Its
 * many-to-one to Turbine cascades save-update, so saving a point also saves or updates its
 * turbine.
 */
using NHibernate.Mapping.Attributes;

using System.ComponentModel;

using Description=NHibernate.Mapping.Attributes.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true)]
    public class TurbineEfficency
    {
        [Id(Name = "ID"), Generator(1, Class = "native"), DisplayName(""), Browsable(false)]
        public virtual long ID { get; set; }

        [ManyToOne(Column = "TURBINEEFFICENCY_ID", ClassType = typeof(Turbine), Cascade = "save-update")]
        public virtual Turbine Turbine { get; set; }

        [Property]
        public virtual double Flow { get; set; }

        [Property]
        public virtual double GeneratorOutputInKW { get; set; }

        public TurbineEfficency()
        {
        }

        /// <summary>
        /// Leaves Turbine null; the point is linked to its turbine separately.
        /// </summary>
        public TurbineEfficency(double flow, double genertorOutputInKW)
        {
            this.Flow = flow;
            this.GeneratorOutputInKW = genertorOutputInKW;

        }
    }
}
