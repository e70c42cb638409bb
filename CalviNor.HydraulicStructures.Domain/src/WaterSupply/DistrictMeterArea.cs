/*
 * Defines a persisted district meter area whose NHibernate mapping comes from the attributes on
 * each member. The constructor gives a new instance an empty consumption point list, default
 * estimation methods and a constant-zero system input provider, so it can be saved straight away.
 * Most settings are plain columns, and the many time series inputs are references to separately
 * stored TimeSeriesProviderInfo rows. The Boundary geometry is held in memory and stored only
 * through its WKT text. AddConsumptionPoint and RemoveConsumptionPoint keep the list and each
 * point's back reference in step.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using System;
	using System.Collections.Generic;
	using NetTopologySuite.IO;
	using GeoAPI.Geometries;
	using NHibernate.Mapping.Attributes;

	/// <summary>
	/// Represents a DMA is the smallest allocation unit on the distribution system; all requests must be within one DMA (Water Loss Taskforce, 2013).
	/// </summary>
	[Class( DynamicUpdate = true )]
	public class DistrictMeterArea
	{
		/// <summary>
		/// How to estimate metering inacurrancies.
		/// </summary>
		public enum MeteringInaccuraciesEstimationMethods
		{
			/// <summary>
			/// Time series supplied by the user.
			/// </summary>
			UserDefinedTimeSeries,
			/// <summary>
			/// Percentage of supply.
			/// </summary>
			PercentageOfInputVolume,
			/// <summary>
			/// Percentage of metered consumption.
			/// </summary>
			PercentageOfMeteredConsumption
		}

		/// <summary>
		/// How to estimate unauthorized consumption.
		/// </summary>
		public enum UnauthorizedEstimationMethods
		{
			/// <summary>
			/// Time series supplied by the user.
			/// </summary>
			UserDefinedTimeSeries,
			/// <summary>
			/// Percentage of supply.
			/// </summary>
			PercentageOfInputVolume,
			/// <summary>
			/// Percentage of billed consumption.
			/// </summary>
			PercentageOfBilledAuthorizedConsumption
		}

		/// <summary>
		/// Chooses how unmetered consumption is estimated; the constructor sets
		/// NumberOfConsumerByPattern as the default.
		/// </summary>
		public enum UnmeteredConsumptionEstmationMethods
		{
			NumberOfConsumerByPattern,
			PercentageOfMetered
		}

		public DistrictMeterArea()
		{
			// The list is created here so that AddConsumptionPoint can be called on a new instance
			// without a null check.
			ConsumptionPoints = new List<ConsumptionPoint>();

			UnmeteredConsumptionEstmationMethod = UnmeteredConsumptionEstmationMethods.NumberOfConsumerByPattern;
			UnauthorizedEstimationMethod = UnauthorizedEstimationMethods.PercentageOfInputVolume;
			MeteringInaccuraciesEstimationMethod = MeteringInaccuraciesEstimationMethods.PercentageOfInputVolume;

			// SystemInputVolume is mapped NotNull, so a new area gets a constant provider of 0 to
			// satisfy that constraint; the save-update cascade stores it together with the area.
			SystemInputVolume = new TimeSeriesProviderInfo
			{
				Name = "Name",
				DataSourceType = TimeSeriesProviderInfo.DataSourceTypes.ConstantValue,
				ConstantValue = 0
			};

			// The default minimum night flow window runs from hour 2 to hour 3. Both ends are
			// doubles, so fractional hours can be stored.
			StartMinimumNighlyFlowHour = 2;
			EndMinimumNighlyFlowHour = 3;
		}

		[Id( Name = "ID" )]
		[Generator( 1, Class = "native" )]
		public virtual long ID { get; set; }

		[Property]
		public virtual string Name { get; set; }

		[Property]
		public virtual string CloudCode { get; set; }

		[Property]
		public virtual string Description { get; set; }

		[Property]
		public virtual int NumberOfServiceConnections { get; set; }

		[Property]
		public virtual double AverageLengthOfServiceConnections { get; set; }

		[Property]
		public virtual double PipeLength { get; set; }

		[Property]
		public virtual double PercentageOfYearInWhichSystemIsPressurised { get; set; }

		[Property]
		public virtual double AveragePressureOfOperation { get; set; }

		[Property]
		public virtual double CostOfLeakage { get; set; }

		[Property]
		public virtual double OrificeExponent { get; set; }

		/// <summary>
		/// Because the bag is Inverse, NHibernate writes DISTRICTMETERAREA_ID from each point's
		/// DistrictMeterArea reference and not from this list, so that reference must be set. With
		/// all-delete-orphan, a point removed from the list is deleted, and deleting the area
		/// deletes all of its points.
		/// </summary>
		[Bag( Name = "ConsumptionPoints", Cascade = "all-delete-orphan", Inverse = true )]
		[Key( 1, Column = "DISTRICTMETERAREA_ID" )]
		[OneToMany( 2, ClassType = typeof( ConsumptionPoint ) )]
		public virtual IList<ConsumptionPoint> ConsumptionPoints { get; set; }

		[Property]
		public virtual UnmeteredConsumptionEstmationMethods UnmeteredConsumptionEstmationMethod { get; set; }

		[Property]
		public virtual double DomesticUnmeteredPercentage { get; set; }

		[Property]
		public virtual double IndustrialUnmeteredPercentage { get; set; }

		[Property]
		public virtual double ServicesUnmeteredPercentage { get; set; }

		[ManyToOne( Column = "DEFAULTDOMESTICCONSUMPTION_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo DefaultDomesticConsumption { get; set; }

		[ManyToOne( Column = "DEFAULTINDUSTRIALCONSUMPTION_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo DefaultIndustrialConsumption { get; set; }

		[ManyToOne( Column = "DEFAULTSERVICECONSUMPTION_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo DefaultServiceConsumption { get; set; }

		[ManyToOne( Column = "SYSTEMINPUTVOLUME_ID", NotNull = true, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo SystemInputVolume { get; set; }

		[ManyToOne( Column = "SYSTEMOUTPUTVOLUME_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo SystemOutputVolume { get; set; }

		[ManyToOne( Column = "RESERVOIRINFLOW_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo ReservoirInflow { get; set; }

		[ManyToOne( Column = "RESERVOIROUTFLOW_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo ReservoirOutflow { get; set; }

		[ManyToOne( Column = "PRESSUREPROVIDER_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo PressureProvider { get; set; }

		[Property]
		public virtual UnauthorizedEstimationMethods UnauthorizedEstimationMethod { get; set; }

		[ManyToOne( Column = "USERDEFINEDUNAUTHORIZEDCONSUMPTION_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo UserDefinedUnauthorizedConsumption { get; set; }

		[Property]
		public virtual double UnauthorizedPercentage { get; set; }

		[Property]
		public virtual double StartMinimumNighlyFlowHour { get; set; }

		[Property]
		public virtual double EndMinimumNighlyFlowHour { get; set; }

		[Property]
		public virtual MeteringInaccuraciesEstimationMethods MeteringInaccuraciesEstimationMethod { get; set; }

		[ManyToOne( Column = "USERDEFINEDMETERINGINACCURACY_ID", NotNull = false, Cascade = "save-update" )]
		public virtual TimeSeriesProviderInfo UserDefinedMeteringInaccuracy { get; set; }

		[Property]
		public virtual double MeteringInaccuraciesPercentage { get; set; }

		[Property]
		public virtual double LeakageOnTransmissionOrDistributionMainsPercentage { get; set; }

		[Property]
		public virtual double LeakageAndOverflowsAtStorageTanksPercentage { get; set; }

		/// <summary>
		/// The column name is shorter than the property name, so a rename must keep this explicit
		/// column.
		/// </summary>
		[Property( Column = "LeakageOnServiceConnectionsUpToPointOfCustomerMeteringPercentag" )]
		public virtual double LeakageOnServiceConnectionsUpToPointOfCustomerMeteringPercentage { get; set; }

		[ManyToOne( Column = "WATERSUPPLYSYSTEM_ID", NotNull = true, ClassType = typeof( WaterSupplySystem ) )]
		public virtual WaterSupplySystem WaterSupplySystem { get; set; }

		/// <summary>
		/// MassBalance, MinimumNightlyFlow and Boundary carry no mapping attributes and are not
		/// persisted directly. Boundary reaches the database only through GeometryWkt.
		/// </summary>
		public virtual MassBalance MassBalance { get; set; }

		public virtual MinimumNightlyFlow MinimumNightlyFlow { get; set; }

		public virtual IGeometry Boundary { get; set; }

		/// <summary>
		/// The WKT Representation for Boundary geometry.
		/// </summary>
		/// <remarks>
		/// this property is needed for database sert/retrieval
		/// </remarks>
		[Property( Length = 9999 )]
		public virtual string GeometryWkt
		{
			get
			{
				// With no boundary the getter returns an empty string rather than null.
				if (Boundary == null)
				{
					return string.Empty;
				}
				else
				{
					return Boundary.AsText();
				}
			}
			set
			{
				// A null value clears the boundary. Text that WKTReader cannot parse also sets
				// Boundary to null instead of throwing, so a bad stored value loads as an area
				// with no boundary.
				if (value != null)
				{
					WKTReader wktReader = new WKTReader();
					try
					{
						Boundary = wktReader.Read( value );
					}
					catch (Exception)
					{
						Boundary = null;
					}
				}
				else
				{
					Boundary = null;
				}
			}
		}

		public virtual void AddConsumptionPoint( ConsumptionPoint consumptionPoint )
		{
			// There is no duplicate check, so adding the same point twice puts it in the list
			// twice.
			ConsumptionPoints.Add( consumptionPoint );
			// Setting the back reference is what persists the link, because the collection mapping
			// is inverse.
			consumptionPoint.DistrictMeterArea = this;
		}

		public virtual void RemoveConsumptionPoint( ConsumptionPoint consumptionPoint )
		{
			// Under all-delete-orphan, removing a point here deletes it when the session flushes.
			// The back reference is cleared even if the point was not in the list.
			ConsumptionPoints.Remove( consumptionPoint );
			consumptionPoint.DistrictMeterArea = null;
		}
	}
}
