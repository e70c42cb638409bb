
/*
 * Joined-subclass entity that extends WaterStructure and shares its ID as key. It describes an
 * area planted with a crop: the crop, whether it is permanent, the planting year and the area. It
 * also has optional links to the IrrigationUnit that owns it and the IrrigationMethod used.
 */
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [JoinedSubclass(ExtendsType = typeof(WaterStructure), DynamicUpdate = true), Key(Column = "ID")]
    public class CultivatedArea : WaterStructure
    {
        [ManyToOne(Column = "CROP_ID", ClassType = typeof(Crop))]
        public virtual Crop Crop { get; set; }

        [Property]
        public virtual bool Permanent { get; set; }

        /// <summary>
        /// ANO DE PLANTAÇÃO
        /// </summary>
        [Property]
        public virtual int PlantationYear { get; set; }

        [Property]
        public virtual double Area { get; set; }

        /// <summary>
        /// IrrigationUnit.AddCultivatedArea sets this, and that unit's inverse bag relies on it to
        /// persist the link.
        /// </summary>
        [ManyToOne(Column = "IRRIGATION_UNIT_ID", ClassType = typeof(IrrigationUnit))]
        public virtual IrrigationUnit IrrigationUnit { get; set; }

        [ManyToOne(Column = "IRRIGATION_METHOD_ID", ClassType = typeof(IrrigationMethod))]
        public virtual IrrigationMethod IrrigationMethod { get; set; }

        public CultivatedArea()
        {
        }

        /// <summary>
        /// Sets the inherited ExternalId and Name; Crop and the other links stay null until
        /// assigned.
        /// </summary>
        public CultivatedArea(string externalId, string name)
        {
            this.ExternalId = externalId;
            this.Name = name;
        }

        public CultivatedArea(string name)
        {
            this.Name = name;
        }
    }
}
