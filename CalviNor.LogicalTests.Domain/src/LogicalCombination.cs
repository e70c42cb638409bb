/*
 * Combines two persisted logical tests with And or Or, forming a tree in which either operand may
 * itself be a combination. Both operands are many-to-one references to LogicalTest rows mapped
 * NotNull, so both must be set before a combination is saved. FullTestString walks the tree
 * recursively, asking each operand for its own string and wrapping the pair in parentheses.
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
    public class LogicalCombination : LogicalTest
    {
        public enum LogicalOperators { And = 1, Or = 2 };

        LogicalOperators logicalOperator;

        [Property(NotNull = true)]
        public virtual LogicalOperators LogicalOperator
        {
            get { return logicalOperator; }
            set { logicalOperator = value; }
        }

        LogicalTest logicalTest1;

        [ManyToOne(Column = "LOGICALTEST1_ID", NotNull = true, Name = "LogicalTest1")]
        public virtual LogicalTest LogicalTest1
        {
            get { return logicalTest1; }
            set { logicalTest1 = value; }
        }

        LogicalTest logicalTest2;

        [ManyToOne(Column = "LOGICALTEST2_ID", NotNull = true, Name = "LogicalTest2")]
        public virtual LogicalTest LogicalTest2
        {
            get { return logicalTest2; }
            set { logicalTest2 = value; }
        }

        public override string FullTestString
        {
            get
            {
                string LT1 = "";
                string LT2 = "";
                string op = "";

                if (LogicalTest1 != null)
                    LT1 = LogicalTest1.FullTestString;

                if (LogicalTest2 != null)
                    LT2 = LogicalTest2.FullTestString;

                // Any value other than And prints as or, including the unset zero value of a
                // default-constructed instance.
                if (LogicalOperator == LogicalOperators.And)
                    op = " and ";
                else
                    op = " or ";

                // Returns an empty string unless both operands give non-empty text, so one empty
                // child empties every enclosing combination. Example: operands printing A and B
                // with And give "(A and B)".
                if (LT1 != "" && LT2 != "")
                    return ("(" + LT1 + op + LT2 + ")");
                else
                    return "";
            }
        }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.LogicalCombination; }
        }

        public LogicalCombination() { }

        /// <summary>
        /// Leaves both operands null, so FullTestString returns an empty string until they are
        /// assigned.
        /// </summary>
        public LogicalCombination(LogicalOperators LogicalOperator, string Description)
        {
            this.Description = Description;
            this.logicalOperator = LogicalOperator;
        }

        public LogicalCombination(LogicalOperators LogicalOperator, LogicalTest L1, LogicalTest L2)
        {
            this.logicalOperator = LogicalOperator;
            logicalTest1 = L1;
            logicalTest2 = L2;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
