/*
 * NHibernate entity for a crop: a database-generated ID, a name and a required link to a CropGroup
 * through the CROPS_ID column. ToString returns the name, so it is null for a crop built without
 * one.
 */
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true)]
    public class Crop
    {
        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [ManyToOne(Column = "CROPS_ID", NotNull = true, ClassType = typeof(CropGroup))]
        public virtual CropGroup CropGroup { get; set; }

        public Crop()
        {
        }

        public Crop(string name)
        {
            this.Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
