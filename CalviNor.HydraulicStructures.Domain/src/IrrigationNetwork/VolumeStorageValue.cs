using System;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>Represents a value for a volume
	/// measurement for a certain reservoir or dam</summary>
	[Class(Table = "HS_VOLUMESTORAGEVALUES", DynamicUpdate = true)]	
	public class VolumeStorageValue
	{
		#region Properties
		/// <summary>
		/// Unique identifier for this volume storage value
		/// </summary>
		[Id(1, Name = "ID", Column = "VOLUMESTORAGEVALUE_ID", UnsavedValue = "0")]
		[Generator(1, Class = "native")]
		public virtual long ID { get; set; }

		/// <summary>
		/// The volume storage where this volume value belongs to
		/// </summary>
		[ManyToOne(Column = "VOLUME_STORAGE_ID", ClassType = typeof(VolumeStorage))]
		public virtual VolumeStorage VolumeStorage { get; set; }

		/// <summary>
		/// The date/time on which the measurement was taken
		/// </summary>
		[Property]
		public virtual DateTime Instant { get; set; }

		/// <summary>
		/// The actual value of the measurement taken
		/// </summary>
		[Property]
		public virtual double Value { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor for this volume storage value
		/// </summary>
		public VolumeStorageValue() {}

		/// <summary>
		/// Constructor to identify a volume storage value
		/// </summary>
		/// <param name="instant">The date/time on which the measurement was taken</param>
		/// <param name="value">The actual value of the measurement taken</param>
		public VolumeStorageValue(DateTime instant, double value)
		{			
			// VolumeStorage stays null here. VolumeStorage.AddStorageValue sets it, and the stored
			// row only links to its storage through that reference.
			this.Instant = instant;
			this.Value = value;
		}
		#endregion
	}//end VolumeStorageValue
}//end CalviNor.HydraulicStructures.Domain.IrrigationNetwork namespace
