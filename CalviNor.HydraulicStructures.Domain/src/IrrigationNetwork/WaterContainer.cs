using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CalviNor.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;
using Description = System.ComponentModel.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>
	/// Represents a generic water container type
	/// This object is mapped in DB as <code>HS_WATERCONTAINER</code> and
	/// extends the <see cref="WaterStructure">WaterStructure</see>.
	/// 
	/// Here we define all the generic properties associated with
	/// a water container type. Inheritance will be used in this module
	/// as shorter tables will be created for some derived types.
	/// 
	/// Mostly the water containers establish a conjunction between the rest of water structures.
	/// That is they establish its connection by having inflow and outflow connections, each
	/// containing <see cref="WaterObjectConnector">connections</see>. Also they posses
	/// the information about which users where connected to this water container and
	/// from which it consumes its water.
	/// </summary>
	[JoinedSubclass(Table = "HS_WATERCONTAINER", ExtendsType = typeof(WaterStructure), DynamicUpdate = true)]
	[Key(Column = "ID")]
    [TypeConverter(typeof(ListExpandableConverter))]
	public abstract class WaterContainer : WaterStructure
	{
		#region Associations
		/// <summary>
		/// The incoming water connections to this water structure. Connections
		/// are <see cref="WaterObjectConnector">WaterObjectConnectors</see>
		/// </summary>
		[Bag(0, Name = "InflowConnections", Inverse = true, Cascade = "all-delete-orphan")]
		[Key(1, Column = "WATERCONTAINER_TO_ID")]
		[OneToMany(2, ClassType = typeof(WaterObjectConnector))]
		[Browsable(false)]
		public virtual IList<WaterObjectConnector> InflowConnections { get; set; }

		/// <summary>
		/// The outgoing water connections from this water structure. Connections
		/// are <see cref="WaterObjectConnector">WaterObjectConnectors</see>
		/// </summary>
		[Bag(0, Name = "OutflowConnections", Inverse = true, Cascade = "all-delete-orphan")]
		[Key(1, Column = "WATERCONTAINER_FROM_ID")]
		[OneToMany(2, ClassType = typeof(WaterObjectConnector))]
		[Browsable(false)]
		public virtual IList<WaterObjectConnector> OutflowConnections { get; set; }

		/// <summary>
		/// The water consumers that were connected to this water
		/// structure.
		/// </summary>
		[Bag(0, Name = "WaterConsumers", Inverse = true, Cascade = "all-delete-orphan")]
		[Key(1, Column = "WATERCOINTAINER_SOURCE_ID")]
		[OneToMany(2, ClassType = typeof(WaterConsumer))]
		[Browsable(false)]
		public virtual IList<WaterConsumer> WaterConsumers { get; set; }

		/// <summary>
		/// Each read builds a new BindingList over the same WaterConsumers list. Edits through it
		/// change that list, but they do not set the consumer's Source. Listeners on one instance
		/// see nothing done through another.
		/// </summary>
		[Category("Water Container")]
		[DisplayName("Water Consumers")]
		[Description("The water consumers list for this Water Container")]
		[TypeConverter(typeof(ListConverter<WaterConsumer>))]
		[Browsable(false)]
		public virtual BindingList<WaterConsumer> WaterConsumersBinding
		{
			get { return new BindingList<WaterConsumer>(this.WaterConsumers); }
		}
		#endregion

		#region Properties

		/// <summary>The maximum water volume when the water container is full.</summary>
		/// <unit>10^6 m³</unit>
		[Browsable(false)]
		public virtual double MaximumVolume { get; set; }
	    

		/// <summary>Flag defining if the the Evaporation Mode is active for this Water Container.</summary>
		[Category("Water Container")]
		[DisplayName("Calculate Evaporation")]
		[Description("Flag defining if the the Evaporation Mode is active for this Water Container")]
		public virtual bool EvaporationActive { get; set; }

		/// <summary>
		/// Hidden and unmapped here. It is paired with EvaporationSeriesInfo and read in the units
		/// given by EvaporationUnits.
		/// </summary>
		[Browsable(false)]
		public virtual TimeSeries EvaporationSeries { get; set; }

	    /// <summary>
	    /// Evaporation time series information
	    /// </summary>
        /// <unit>mm/month or m/s</unit>
	    public virtual TimeSeriesInformation EvaporationSeriesInfo { get; set; }

		/// <summary>Units in which evaporation values are given.
        /// Valid option are mm/month and m/s.</summary>
        /// <keys>{"mm/month", "m/s"}</keys>
		[Category("Water Container")]
		[DisplayName("Evaporation Units")]
		[Description("Units in which evaporation values are given\n Valid option are mm/month and m/s")]
		[Browsable(false)]
		public virtual string EvaporationUnits { get; set; }

		/// <summary>The Actual Evaporation Flow</summary>
		/// <unit>m³/s</unit>
		[Category("Water Container")]
		[DisplayName("Actual Evaporation Flow")]
		[Description("The Actual Evaporation Flow in meters^3/seconds")]
		[Browsable(false)]
		public virtual double CurrentEvaporationFlow { get; set; }

		/// <summary>
		/// Flag defining if the the Precipitation is active for this Water Container
		/// </summary>
		[Category("Water Container")]
		[DisplayName("Consider Precipitation")]
		[Description("Flag defining if the the Precipitation is active for this Water Container")]
		public virtual bool PrecipitationActive { get; set; }

        /// <summary>
        /// Like the evaporation series: hidden, unmapped, and interpreted in PrecipitationUnits.
        /// </summary>
        [Browsable(false)]
		public virtual TimeSeries PrecipitationSeries { get; set; }

	    /// <summary>
	    /// Precipitation time series information
	    /// </summary>
        /// <unit>mm/month or m/s</unit>
	    public virtual TimeSeriesInformation PrecipitationSeriesInfo { get; set; }

		/// <summary>Units in which precipitation values are given.
        /// Valid option are mm/month and m/s.</summary>
        /// <keys>{"mm/month", "m/s"}</keys>
		[Category("Water Container")]
		[DisplayName("Evaporation Units")]
		[Description("Units in which precipitation values are given\n Valid option are mm/month and m/s")]
		[Browsable(false)]
		public virtual string PrecipitationUnits { get; set; }

		/// <summary>The Actual Precipitation Flow</summary>
		/// <unit>m³/s</unit>
		[Category("Water Container")]
		[DisplayName("Actual Precipitation Flow")]
		[Description("The Actual Precipitation Flow in meters^3/seconds")]
		[Browsable(false)]
		public virtual double CurrentPrecipitationFlow { get; set; }


		/// <summary>
		/// Runtime value with no mapping or description. The constructor sets it to zero.
		/// </summary>
		[Browsable(false)]
		public virtual double CurrentLossFlow { get; set; }


		/// <summary>The current water volume on this 
		/// water container</summary>
		/// <unit>10^6 m³</unit>
		[Category("Water Container")]
		[DisplayName("Actual Volume")]
		[Description("The Actual Water Level in meters^3")]
		[Browsable(false)]
		public virtual double CurrentVolume { get; set; }


		/// <summary>The current level </summary>
		/// <unit>m</unit>
		[Browsable(false)]
		public virtual double CurrentLevel
		{
			get
			{
				// Not stored. It is recomputed on every read from CurrentVolume through the
				// subclass's conversion, so it changes whenever CurrentVolume changes.
				return this.GetLevelFromVolume(this.CurrentVolume);
			}
		}

		/// <summary>The current depth </summary>
		/// <unit>m</unit>
		[Browsable(false)]
		public virtual double CurrentDepth
		{
			get
			{
				// Derived from CurrentVolume on each read, like CurrentLevel.
				return this.GetDepthFromVolume(this.CurrentVolume);
			}
		}

		/// <summary>The current surface area </summary>
        /// <unit>m²</unit>
		[Browsable(false)]
		public virtual double CurrentSurfaceArea
		{
			get
			{
				// Derived from CurrentVolume on each read through the subclass's geometry.
				return this.GetSurfaceAreaFromVolume(CurrentVolume);
			}
		}

		/// <summary>The current relative volume percentage </summary>
        /// <unit>%</unit>
		[Browsable(false)]
		public virtual double CurrentRelativeVolumePercentage
		{
			get
			{
				// Both volumes are in 10^6 m³, so the units cancel: 30 / 120 * 100 = 25. Double
				// division never throws. A MaximumVolume of zero gives Infinity for a positive
				// volume and NaN for a zero volume.
				return ((this.CurrentVolume / this.MaximumVolume) * 100);
			}
		}

		/// <summary>
		/// No mapping attribute, so it is not stored with the container.
		/// </summary>
		[Browsable(false)]
		public virtual int OrderNumber { get; set; }

		/// <summary>
		/// Visible in the editor but without a mapping attribute here, so the flag is not stored by
		/// this class.
		/// </summary>
		[Category("Water Container")]
		[DisplayName("Write Timeseries")]
		[Description("If the model outputs time series for this Water Container")]
		public virtual bool WriteTimeSeries { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor of the WaterContainer abstract class
		/// </summary>
		public WaterContainer()
		{
			// All collections and series descriptions are created here so the Add methods and
			// editors can use a new container straight away.
			this.InflowConnections = new List<WaterObjectConnector>();
			this.OutflowConnections = new List<WaterObjectConnector>();
		    this.WaterConsumers = new List<WaterConsumer>();
		    this.EvaporationSeriesInfo = new TimeSeriesInformation();
		    this.PrecipitationSeriesInfo = new TimeSeriesInformation();
		    this.CurrentLossFlow = 0.0;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Allows you to add a new outgoing <see cref="WaterObjectConnector">WaterObjectConnectors</see>
		/// from this <see cref="WaterContainer"/>
		/// </summary>
		/// <param name="outflowConnection">The <see cref="WaterObjectConnector">WaterObjectConnector</see>
		/// that leaves this Container.</param>
		public virtual void AddOutflowConnection(WaterObjectConnector outflowConnection)
		{
			// Outflow connections form an inverse bag keyed on WATERCONTAINER_FROM_ID. Setting
			// From below is what makes the link persist.
			this.OutflowConnections.Add(outflowConnection);
			outflowConnection.From = this;
		}

		/// <summary>
		/// Allows you to add a new incoming <see cref="WaterObjectConnector">WaterObjectConnectors</see>
		/// to this <see cref="WaterContainer"/>.
		/// </summary>
		/// <param name="inflowConnection">The <see cref="WaterObjectConnector">WaterObjectConnector</see>
		/// incoming to this <see cref="WaterStructure"/>.</param>
		public virtual void AddInflowConnection(WaterObjectConnector inflowConnection)
		{
			// Inflow connections form an inverse bag keyed on WATERCONTAINER_TO_ID. Setting To
			// below is what makes the link persist.
			this.InflowConnections.Add(inflowConnection);
			inflowConnection.To = this;
		}

		/// <summary>
		/// Allows you to add a new water consumer that will be connected
		/// to this water container
		/// </summary>
		/// <param name="waterConsumer">The water consumer instance to add to this water container</param>
		public virtual void AddWaterConsumer(WaterConsumer waterConsumer)
		{
			// The consumer's Source is set before the list add, so the consumer already points
			// here when it enters the list.
			waterConsumer.Source = this;
		    WaterConsumers.Add(waterConsumer);
		}		
		#endregion

        /// <summary>
        /// Subclasses supply the geometry. CurrentSurfaceArea, CurrentLevel and CurrentDepth all
        /// delegate to these conversions.
        /// </summary>
        public abstract double GetSurfaceAreaFromVolume(double volume);

        public abstract double GetLevelFromVolume(double volume);
 
        public abstract double GetDepthFromVolume(double volume);

        /// <summary>
        /// Converts in the opposite direction, from a level in m to a volume in 10^6 m³.
        /// </summary>
        public abstract double GetVolumeFromLevel(double level);
	}//end WaterContainer
}//end CalviNor.HydraulicStructures.Domain.IrrigationNetwork namespace
