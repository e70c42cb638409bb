using System;
using System.ComponentModel;
using System.Drawing.Design;
using CalviNor.Generic;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>This object represents a list of water structures and plants belonging to a subsystem.
	/// This is a join table for the many-to-many mapping between the <see cref="WaterStructure">WaterStructures</see>
	/// and the <see cref="SubSystem">SubSystem</see>.
	/// The mapping is always obtained between one subsystem and one water structure</summary>
	[Class(Table = "HS_WATERSTRUCTUREINSUBSYS", DynamicUpdate = true)]
    [Serializable]
	[TypeConverter(typeof(ListExpandableConverter))]
	public class WaterStructureInSubSystem
	{
		#region Properties
		/// <summary>The id of the water structure in sub-system relation</summary>
		[Id(1, Name = "ID", Column = "WATSTRINSUBSYS_ID", UnsavedValue = "0")]
		[Generator(1, Class = "native")]
		public virtual long ID { get; set; }

        /// <summary>
        /// The water structure that belongs to this Sub-System.
        /// </summary>
		/// <remarks>Cannot be null.</remarks>		
		[ManyToOne(Column = "WATERSTRUCTURE_ID", ClassType = typeof(WaterStructure), NotNull = true)]
		public virtual WaterStructure WaterStructure { get; set; }

        /// <summary>
        /// The SubSystem where the <see cref="WaterStructure"/> belongs to.
        /// </summary>
		/// <remarks>Cannot be null.</remarks>
		[ManyToOne(Column = "WATERSTRUCTUREINSUBSYSTEM_ID", ClassType = typeof(SubSystem), NotNull = true)]
		public virtual SubSystem SubSystem { get; set; }

		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor for <see cref="WaterStructureInSubSystem"/>
		/// </summary>
		public WaterStructureInSubSystem() {}

        /// <summary>
        /// Constructor designed to identify an instance of this class.
        /// </summary>
        /// <param name="waterStructure">The water structure belonging to this Sub-System.</param>
        /// <param name="subSystem">The Sub-System where the water structure belongs to.</param>
        public WaterStructureInSubSystem(WaterStructure waterStructure, SubSystem subSystem)
		{
			// The mapping marks both references as not null, so both must be set before saving.
			// This constructor accepts null.
			this.WaterStructure = waterStructure;
			// This does not update WaterStructure.SubSystem. The two sides of that link are set
			// independently.
			this.SubSystem = subSystem;
        }
        #endregion
    }
}
