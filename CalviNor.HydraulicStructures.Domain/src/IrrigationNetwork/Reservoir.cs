/*
 * Defines an abstract reservoir type that adds one persisted value, the initial water level in
 * meters. It is mapped as an NHibernate joined subclass of WaterContainer that shares the ID key
 * column.
 */
using CalviNor.Generic;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [NHibernate.Mapping.Attributes.JoinedSubclassAttribute(ExtendsType = typeof(WaterContainer), DynamicUpdate = true)]
    [NHibernate.Mapping.Attributes.Key(Column = "ID")]
    [TypeConverter(typeof(ListExpandableConverter))]
    public abstract class Reservoir : WaterContainer
    {
        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("Initial water level")]
        [Description("The initial water level in the reservoir, in meters")]
        public virtual double InitialWaterLevel { get; set; }

        public Reservoir()
        {
        }
    }
}
