/*
 * Stores an energy-tariff condition as an NHibernate joined subclass of LogicalTest: the tariff's
 * name and an InsidePeriod flag, both mapped columns. It holds data only, and FullTestString
 * returns Name, so a test without a Name displays null.
 */
namespace CalviNor.LogicalTests.Domain
{
    using System;
    using CalviNor.Generic;
    using NHibernate.Mapping.Attributes;
    using System.ComponentModel;

    [System.ComponentModel.TypeConverter(typeof(ListExpandableConverter))]
    [JoinedSubclass(ExtendsType = typeof(LogicalTest), Lazy = false)]
    [Key(Column = "ID")]
    public class EnergyTariffTest : LogicalTest
    {
        [Property()]
        public virtual string EnergyTariffName { get; set; }

        [Property()]
        public virtual bool InsidePeriod { get; set; }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.EnergyTariff; }
        }

        public override string FullTestString
        {
            get { return Name; }
        }
    }
}
