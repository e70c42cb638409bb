using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalviNor.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;
using Description = System.ComponentModel.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>
	/// Represents a general water structure. Every object in the <see cref="IrrigationNetwork"/>
	/// namespace extends from this object. This object is mapped in DB as
	/// <code>HS_WATERSTRUCTURE</code> and extends the <see cref="WaterBaseElement">WaterBaseElement</see>.
	/// </summary>
	[Serializable]
	[JoinedSubclass(Table = "HS_WATERSTRUCTURE", ExtendsType = typeof(WaterBaseElement), DynamicUpdate = true)]
	[Key(Column = "ID")]
	public class WaterStructure : WaterBaseElement
	{
		#region Properties
        /// <summary>Description of the Water Structure</summary>
		[Property]
		[Category("Base Properties")]
		[DisplayName("Description")]
		[Description("The description of the Water Structure")]
		public virtual string Description { get; set; }

		/// <summary>Subsystem to which the water structure belongs to.
        /// This property is the adjoint of the property <see cref="WaterStructureInSubSystem.SubSystem"/> in the class <see cref="WaterStructureInSubSystem"/>.</summary>
		[ManyToOne(Column = "SUBSYSTEM_ID", ClassType = typeof(SubSystem), Lazy = Laziness.Proxy)]
		[Category("Base Properties")]
		[DisplayName("SubSystem")]
		[Description("SubSystem of the WaterStructure")]
		[Browsable(false)]
		public virtual SubSystem SubSystem { get; set; }

        /// <summary>Order usefull to write data for the executable modules.</summary>
		[Property]
		[Category("Base Properties")]
		[DisplayName("Element ID")]
		[Description("The Element ID of the Water Structure")]
		[Browsable(false)]
		public virtual int ElementId { get; set; }

        /// <summary>Order usefull to write data for the executable modules. Not yet used.</summary>
		[Property]
		[Category("Base Properties")]
		[DisplayName("Element Order")]
		[Description("The Element order of the Water Structure")]
		[Browsable(false)]
		public virtual int ElementOrder { get; set; }

	    /// <summary>
	    /// Not mapped and not created by this class, so it is null until something assigns it.
	    /// </summary>
	    [Browsable(false)]
	    [DisplayName("Output Time Series")]
	    public virtual Dictionary<string, TimeSeries> OutputTimeSeries { get; set; }

		#endregion

        #region Methods
        /// <summary>
        /// A string repesenting this Water Structure.
        /// </summary>
		public override string ToString()
		{
			// Returns Name unchanged, which may be null. Connector labels are built from this
			// value.
			return this.Name;
        }
        #endregion
    }
}
