using System.Collections.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>Represents a set of volume values
	/// for a reservoir, dam or water container</summary>
	[Class(Table = "HS_VOLUMESTORAGE", DynamicUpdate = true)]
	public class VolumeStorage
	{
		#region Properties
		/// <summary>
		/// Unique identifier for this volume storage
		/// </summary>
		[Id(1, Name = "ID", Column = "VOLUMESTORAGE_ID", UnsavedValue = "0")]
		[Generator(1, Class = "native")]
		public virtual long ID { get; set; }

		/// <summary>
		/// The reservoir where this volume storage measurement
		/// was taken
		/// </summary>
		[ManyToOne(Column = "WATER_CONTAINER_ID", ClassType = typeof(WaterContainer))]
		public virtual WaterContainer WaterContainer { get; set; }

		/// <summary>
		/// The actual measurements for the reservoir
		/// </summary>
		[Bag(0, Name = "Values", Inverse = true, Cascade = "all-delete-orphan")]
		[Key(1, Column = "VOLUME_STORAGE_ID")]
		[OneToMany(2, ClassType = typeof(VolumeStorageValue))]
		public virtual IList<VolumeStorageValue> Values { get; set; }

		/// <summary>
		/// The configuration scenario where these volume measurements belong to
		/// </summary>
		[ManyToOne(Column = "SCENARIO_ID", ClassType = typeof(SimulationScenario))]
		public virtual SimulationScenario Scenario { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor for the VolumeStorage class
		/// </summary>
		public VolumeStorage()
		{
			// The list is created up front so AddStorageValue works on a new object. A loaded
			// object gets its bag from NHibernate instead.
			this.Values = new List<VolumeStorageValue>();
        }

		/// <summary>
		/// Constructor to identify an instance of this class
		/// </summary>
		/// <param name="scenario">The scenario where the values for
		/// this volume storage belong to</param>
		/// <param name="waterContainer">The water container corresponding to this
		/// Volume storage measurements</param>
		public VolumeStorage(Shared.Domain.SimulationScenario scenario, WaterContainer waterContainer) :
			this()
		{
			// Chaining to this() guarantees Values exists before any value is added. Neither
			// argument is checked for null.
			this.Scenario = scenario;
			this.WaterContainer = waterContainer;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds a new value to this volume storage object
		/// </summary>
		/// <param name="newValue"></param>
		public virtual void AddStorageValue(VolumeStorageValue newValue)
		{
			// Values is an inverse bag, so VOLUME_STORAGE_ID is written from this back reference,
			// not from the list. Adding the same value twice puts it in the list twice.
			newValue.VolumeStorage = this;
			this.Values.Add(newValue);
		}

		#endregion
	}//end VolumeStorage
}//end CalviNor.HydraulicStructures.Domain.IrrigationNetwork namespace
