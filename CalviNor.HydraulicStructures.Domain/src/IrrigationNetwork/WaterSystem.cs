using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalviNor.Generic;

using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    /// <summary>
    /// This object represents a water system, in the mode in which it is
    /// modeled in the <see cref="IrrigationNetwork"/> module.
    /// This object is mapped in DB as <code>HS_WATERSYSTEM</code>. Its purpose
    /// is to aggregate subsystems together into one single object like a water
    /// system.
    /// </summary>
    [Class(Table = "HS_WATERSYSTEM", DynamicUpdate = true)]
    [Serializable]
    [TypeConverter(typeof(ListExpandableConverter))]
    public class WaterSystem
    {
        #region Properties
        /// <summary>
        /// Unique identifier for this water system. Used as primary key in the DB.
        /// </summary>
        [Id(1, Name = "ID", Column = "WATERSYSTEM_ID", UnsavedValue = "0")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Name of the Water System
        /// </summary>
        [Property]
        public virtual string Name { get; set; }

        /// <summary>
        /// Description of the water system
        /// </summary>
        [Property]
        public virtual string Description { get; set; }

        /// <summary>
        /// List of subsystems contained inside this water system.
        /// </summary>
        [Bag(0, Name = "SubSystems", Inverse = true)]
        [Key(1, Column = "WATERSYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(SubSystem))]
        public virtual IList<SubSystem> SubSystems { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor of this Water System class.
        /// </summary>
        public WaterSystem()
        {
            // The list is created so AddSubSystem works on a new water system.
            this.SubSystems = new List<SubSystem>();
        }

        /// <summary>
        /// Constructor designed to identify an instance of this class.
        /// </summary>
        /// <param name="name">Name of the water system.</param>
        /// <param name="description">Description of the water system.</param>
        public WaterSystem(string name, string description) :
            this()
        {
            // Chaining to this() guarantees SubSystems exists.
            this.Name = name;
            this.Description = description;			
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a sub-system to this Water System.
        /// </summary>
        /// <param name="subSystem">SubSystem to add.</param>
        public virtual void AddSubSystem(SubSystem subSystem)
        {
            // SubSystems is inverse and has no cascade. WATERSYSTEM_ID comes from the back
            // reference set below, and each sub-system has to be saved on its own.
            this.SubSystems.Add(subSystem);
            subSystem.WaterSystem = this;
        }
        #endregion
    }
}
