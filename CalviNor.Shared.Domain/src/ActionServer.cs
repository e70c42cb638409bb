using System;
using NHibernate.Mapping.Attributes;
using System.Runtime.Serialization;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents a server that provides services over internet, like downloading optimal 
    /// forecast results 
    /// </summary>
    [Class(DynamicUpdate = true, Lazy = false)]
	public class ActionServer
    {
		/// <summary>
		/// Gets or sets the unique db id
		/// </summary>
		[DataMember]
        [Id(1, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the server
        /// </summary>
        [DataMember]
        [Property(Unique = true)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the server
        /// </summary>
        [DataMember]
        [Property]
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets the remotehost URL
        /// </summary>
        [DataMember]
        [Property(NotNull = true)]
        public virtual string RemoteHostURL { get; set; }
    }
}
