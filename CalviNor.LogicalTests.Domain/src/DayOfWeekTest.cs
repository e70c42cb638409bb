/*
 * Stores a day-of-week condition as an NHibernate joined subclass of LogicalTest that shares its
 * ID column, with one mapped DayOfWeekTypes column; the display string is simply the inherited
 * Name.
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
    public class DayOfWeekTest : LogicalTest
    {
        [Property()]
        public virtual DayOfWeekTypes DayOfWeek { get; set; }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.DayOfWeek; }
        }

        public override string FullTestString
        {
            get { return Name; }
        }
    }
}
