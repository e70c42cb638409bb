namespace CalviNor.LogicalTests.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using NHibernate.Mapping.Attributes;
    using CalviNor.Generic;
    using Shared;
    using CalviNor.Shared.Domain;

    /// <summary>
    /// Enumerates every LogicalTestTypes value in declaration order, for example to fill a type
    /// selector.
    /// </summary>
    public static class LogicalTestTypesHelper
    {
        /***** Returns all the logical test types *****/
        public static IList<LogicalTest.LogicalTestTypes> GetAllValues()
        {
            return Enum.GetValues(typeof(LogicalTest.LogicalTestTypes)).Cast<LogicalTest.LogicalTestTypes>().ToList();
        }
    }
    
    [System.ComponentModel.TypeConverter(typeof(ListExpandableConverter))]
    [Class(DynamicUpdate = true, Lazy = false)]
    public abstract class LogicalTest : ILogicalTest, IDisplay
    {
        [Id(Name = "ID")]
        [Browsable(false)]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Names must be unique in the table, so two tests with the same name fail on insert.
        /// </summary>
        [Property(Unique = true)]
        public virtual string Name { get; set; }

        [Property()]
        [Browsable(false)]
        public virtual string Description { get; set; }

        /***** Current result of the test: TRUE, FALSE or UNDEFINED *****/
        public enum Results {TRUE, FALSE, UNDEFINED};
        /// <summary>
        /// CurrentResult is not mapped, so every loaded or new test starts as UNDEFINED until
        /// evaluated.
        /// </summary>
        Results currentResult = Results.UNDEFINED;

        [Browsable(false)]
        public virtual Results CurrentResult
        {
            get
            {
                return currentResult;
            }
            set { currentResult = value; }
        }

        /***** Returns the current logical type *****/
        public enum LogicalTestTypes
        {
            /// <summary>
            /// Numeric values identify the kind of test; keep them stable if they are stored or
            /// compared elsewhere.
            /// </summary>
            TimeSeriesTest = 1,         // Test Logic Time
            ItemsInAreaTest = 2,        // Test Logic in Space
            WaterLevelInWaterContainer = 3,     // Test in Water Container
            DayOfWeek = 4,     // Test Logic Day of Week
            TimeOfDay = 5,     // Test Logic Time of Day
            LogicalCombination = 6,    // Logic Combination between two others
            EnergyTariff = 7    // Test Logic Energy Tariff
        };

        public abstract LogicalTestTypes LogicalTestType
        {
            get;
        }

        public abstract string FullTestString
        {
            get;
        }

        /***** Returns a string to be presented in the GUI *****/
        public string Text { get { return Name; } }
    }
}
