/*
 * Stores an irrigation method's name and efficiency as an NHibernate entity. ToString and the
 * IDisplay Text property both return the name, so both are null when no name was set.
 */
using CalviNor.Generic;

using NHibernate.Mapping.Attributes;

using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true), TypeConverter(typeof(ListExpandableConverter))]
    public class IrrigationMethod : IDisplay
    {
        [Id(Name = "ID"), Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual double Efficiency { get; set; }

        public IrrigationMethod()
        { }

        public IrrigationMethod(string name, double efficiency)
        {
            this.Name = name;
            this.Efficiency = efficiency;
        }

        public override string ToString()
        {
            return this.Name;
        }

        [Browsable(false)]
        public virtual string Text
        {
            get { return ToString(); }
        }
    }
}
