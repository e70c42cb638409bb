/*
 * Compares a water container's level against a threshold, stored as an NHibernate joined subclass
 * of LogicalTest that keeps the container only by name. WaterContainer has no mapping attribute,
 * so it is not persisted with the other columns.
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
    public class WaterLevelInWaterContainer : LogicalTest
    {
        /// <summary>
        /// Numbered from 1, unlike LogicalTimeSeriesTest.RelationTypes, where Greater_Than is 0, so
        /// the two enums do not match by value.
        /// </summary>
        public enum RelationTypes { Greater_Than = 1, Less_Than = 2 };

        [Property(NotNull = true)]
        public virtual RelationTypes RelationType { get; set; }

        [Property(NotNull = true)]
        public virtual double WaterLevel { get; set; }

        [Property()]
        public virtual string WaterContainerName { get; set; }

        public virtual object WaterContainer { get; set; }

        public override string FullTestString
        {
            get
            {
                string display = "";
                string waterlevel = WaterLevel.ToString();
                
                // Anything but Greater_Than prints as <, including the unset zero value. Example:
                // level 3.5, Less_Than and container T give "Nível  < 3.5 in T".
                if (RelationType == RelationTypes.Greater_Than)
                    display = " > ";
                else
                    display = " < ";

                return "Nível " + display + waterlevel + " in " + WaterContainerName;
            }
        }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.WaterLevelInWaterContainer; }
        }

        public WaterLevelInWaterContainer()
        { }

        public WaterLevelInWaterContainer(string name, string waterContainerName, RelationTypes relationType)
        {
            this.Name = name;
            this.WaterContainerName = waterContainerName;
            this.RelationType = relationType;
        }
    }
}
