/*
 * Holds an area condition limited by a maximum vehicle count, stored as an NHibernate joined
 * subclass of LogicalTest. Unlike the day, tariff and time-of-day tests, its display string is the
 * Description rather than the Name, and the two-argument constructor fills it.
 */
namespace CalviNor.LogicalTests.Domain
{
    using System;
    using NHibernate.Mapping.Attributes;
    using CalviNor.Generic;
    using System.ComponentModel;

    [System.ComponentModel.TypeConverter(typeof(ListExpandableConverter))]
    [JoinedSubclass(ExtendsType = typeof(LogicalTest), Lazy = false)]
    [Key(Column = "ID")]
    public class LogicalItemsInAreaTest : LogicalTest
    {
        [Property()]
        public virtual int MaximumNumberOfVehicles { get; set; }

        public override string FullTestString
        {
            get { return Description; }
        }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.ItemsInAreaTest; }
        }

        public LogicalItemsInAreaTest()
        { }

        public LogicalItemsInAreaTest(string desc, int numberOfVehicle)
        {
            Description = desc;
            MaximumNumberOfVehicles = numberOfVehicle;
        }
    }
}
