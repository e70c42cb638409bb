/*
 * Stores a time-of-day window as start and end instants plus an InsidePeriod flag, mapped as an
 * NHibernate joined subclass of LogicalTest. It holds no logic of its own; FullTestString returns
 * Name.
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
    public class TimeOfDayTest : LogicalTest
    {
        [Property()]
        public virtual DateTime StartInstant { get; set; }

        [Property()]
        public virtual DateTime EndInstant { get; set; }

        [Property()]
        public virtual bool InsidePeriod { get; set; }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.TimeOfDay; }
        }

        public override string FullTestString
        {
            get { return Name; }
        }
    }
}
