using System;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// A named simulation scenario mapped to the database; equality is by name, not by ID.
    /// </summary>
    [Class(DynamicUpdate = true)]
    public class SimulationScenario
    {
        #region Enums

        /// <summary>
        /// Stored as a byte, so the values keep their order of declaration: Agriculture is 0 and
        /// Hydrological 1.
        /// </summary>
        public enum ScenarioTypes : byte
        {
            Agriculture,
            Hydrological
        }

        #endregion

        #region Persistent Properties

        [Id(0, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual string Description { get; set; }

        [Property]
        public virtual ScenarioTypes Type { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SimulationScenario()
	    {
           
	    }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Scenario name.</param>
        public SimulationScenario(String name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Scenario name.</param>
        /// <param name="description">Scenario description.</param>
        /// <param name="type">Scenario type.</param>
        public SimulationScenario(String name, String description, ScenarioTypes type)
        {
            this.Name = name;
            this.Description = description;
            this.Type = type;
        }

        #endregion


        /// <summary>
        /// ToString, return Name.
        /// </summary>
        /// <returns>Name.</returns>
        public override String ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Compares two scenarios, returns true if Name of objects are equals. 
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>true or false.</returns>
        public override bool Equals(object obj)
        {
            // Two unsaved scenarios with the same name compare equal, and two null names also
            // match; GetHashCode is derived from Name to match.
            if (obj == null) { return false; }

            if (obj is SimulationScenario)
            {
                if (((SimulationScenario)obj).Name == Name) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Hash code based on Name, consistent with Equals.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
