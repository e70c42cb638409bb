using System;
using NHibernate.Mapping.Attributes;
using System.Runtime.Serialization;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Class that describes a parameter used in simulation.
    /// </summary>
    [Serializable]
    [DataContract]
    [Class(DynamicUpdate = true, Lazy = false)]
    public class Parameter
    {
        /// <summary>
        /// Parameter's ID.
        /// </summary>
        [DataMember]
        [Id(0, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Parameter's name.
        /// </summary>
        [Property(Unique = true)]
        [DataMember]
        public virtual String Name { get; set; }

        /// <summary>
        /// Parameter's name in interface.
        /// </summary>
        [DataMember]
        [Property(Unique = true)]
        public virtual String DisplayName { get; set; }

        /// <summary>
        /// Parameter's unit.
        /// </summary>
        [Property]
        [DataMember]
        public virtual string Units { get; set; }

        /// <summary>
        /// Flag that determine if parameter's name can be changed.
        /// </summary>
        [Property]
        [DataMember]
        public virtual bool AllowChangeName { get; set; }

        /// <summary>
        /// Parameter's numeric display format.
        /// </summary>
        [Property]
        [DataMember]
        public virtual string NumericDisplayFormat { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Parameter()
        {
            // The parameterless constructor leaves NumericDisplayFormat null, unlike the others,
            // which set "N2".
            this.AllowChangeName = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Parameter's name.</param>
        public Parameter(String name)
        {
            this.Name = name;
            this.DisplayName = name;
            this.AllowChangeName = true;
            // "N2" is the standard .NET numeric format with two decimal places, e.g. 1234.5 shows
            // as "1,234.50" in an English culture.
            this.NumericDisplayFormat = "N2";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Parameter's name.</param>
        /// <param name="displayName">Parameter's name in interface.</param>
        public Parameter(String name, String displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.AllowChangeName = true;
            this.NumericDisplayFormat = "N2";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Parameter's name.</param>
        /// <param name="displayName">Parameter's name in interface.</param>
        /// <param name="units">Parameter's units.</param>
        public Parameter(String name, String displayName, String units)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Units = units;
            this.AllowChangeName = true;
            this.NumericDisplayFormat = "N2";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Parameter's name.</param>
        /// <param name="displayName">Parameter's name in interface.</param>
        /// <param name="units">Parameter's units.</param>
        /// <param name="allowChangeName">Flag that determine if parameter's name can be changed.</param>
        public Parameter(String name, String displayName, String units, Boolean allowChangeName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Units = units;
            this.AllowChangeName = allowChangeName;
            this.NumericDisplayFormat = "N2";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Parameter's name.</param>
        /// <param name="displayName">Parameter's name in interface.</param>
        /// <param name="units">Parameter's units.</param>
        /// <param name="allowChangeName">Flag that determine if parameter's name can be changed.</param>
        /// <param name="numericDisplayFormat">Parameter's numeric display format.</param>
        public Parameter(String name, String displayName, String units, Boolean allowChangeName, String numericDisplayFormat)
        {
            // Only this overload lets the caller choose the display format; every shorter one
            // fixes it to "N2".
            this.Name = name;
            this.DisplayName = displayName;
            this.Units = units;
            this.AllowChangeName = allowChangeName;
            this.NumericDisplayFormat = numericDisplayFormat;
        }

        /// <summary>
        /// ToString, return Name
        /// </summary>
        /// <returns>Name.</returns>
        public override string ToString()
        {
            // Returns null when Name was never set, as with the parameterless constructor.
            return this.Name;
        }
    }
}
