using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>
	/// Represents the relations between the surface level and
	/// volume for a specific level for a specific reservoir
	/// </summary>
	[Class(Table = "HS_LEVELVOLUMERELATION", DynamicUpdate = true)]	
	public class LevelVolumeRelation
	{
		#region Properties
		/// <summary>
		/// Unique id for this Level Volume Relation
		/// </summary>
		[Id(1, Name = "ID", Column = "LEVELVOLRELATION_ID", UnsavedValue = "0")]
		[Generator(1, Class = "native")]
		public virtual long ID { get; set; }

        /// <summary>Water level.</summary>
		/// <unit>m</unit>
		[Property]
		public virtual double WaterLevel { get; set; }

        /// <summary>Water volume.</summary>
		/// <unit>10^6 m³</unit>
		[Property]
		public virtual double Volume { get; set; }

        /// <summary>Surface area.</summary>
		/// <unit>m²</unit>
		[Property]
		public virtual double SurfaceArea { get; set; }

		/// <summary>
		/// The resrvoir where this relation belongs to
		/// </summary>
		[ManyToOne(Column = "VALLEY_DAMED_RESERVOIR_ID", ClassType = typeof(ValleyDamedReservoir))]
		public virtual ValleyDamedReservoir Reservoir { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor to identify a
		/// relation between the surface level and volume
		/// </summary>
		public LevelVolumeRelation() {}	

		/// <summary>
		/// Full constructor
		/// </summary>
		/// <param name="waterLevel"></param>
		/// <param name="volume"></param>
		/// <param name="surfaceArea"></param>
		public LevelVolumeRelation(double waterLevel, double volume, double surfaceArea)
		{
			// Volume is in 10^6 m³ and area in m². For example, 2.5 and 1200000 mean 2,500,000 m³
			// over 1.2 km². Reservoir stays null here and has to be assigned separately before the
			// relation is tied to a reservoir row.
			this.WaterLevel = waterLevel;
			this.Volume = volume;
			this.SurfaceArea = surfaceArea;
		}
		#endregion

	}//end LevelVolumeRelation
}//end CalviNor.HydraulicStructures.Domain.IrrigationNetwork namespace
