using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>The water needs on certain period of time.</summary>
	[Class(Table = "HS_WATERNEEDS", DynamicUpdate = true)]
	public class WaterNeeds
	{
		#region Properties
		/// <summary>
		/// Unique identifier for this Water Needs. Used as primary key in the DB.
		/// </summary>
		[Id(1, Name = "ID", Column = "WATERNEEDS_ID", UnsavedValue = "0")]
		[Generator(1, Class = "native")]
        public virtual long ID { get; set; }

		/// <summary>
		/// The crop for which the water is needed
		/// </summary>
		[ManyToOne(Column = "CROP_GROUP_ID", ClassType = typeof(CropGroup))]
		public virtual CropGroup CropGroup { get; set; }

		/// <summary>
		/// The simulation scenario on which these water needs make part
		/// </summary>
		[ManyToOne(Column = "SCENARIO_ID", ClassType = typeof(SimulationScenario))]
		public virtual SimulationScenario SimulationScenario { get; set; }

		/// <summary>
		/// The actual needs time series
		/// </summary>
		[ManyToOne(Column = "WATER_NEED_VALUES_ID", ClassType = typeof(TimeSeries))]
		public virtual TimeSeries WaterNeedsValues { get; set; }

        #endregion

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public WaterNeeds() { }
		
		/// <summary>
		/// Constructor identifying a water need instance
		/// </summary>
		/// <param name="cropGroup">The crop for which the water is needed</param>
		/// <param name="scenario">The simulation scenario"</param>
		public WaterNeeds(CropGroup cropGroup, SimulationScenario scenario)
		{
			// WaterNeedsValues stays null until a time series is assigned.
			this.CropGroup = cropGroup;
			this.SimulationScenario = scenario;
		}
		#endregion

        #region Methods
        /// <summary>
        /// Override of the default Equals Method
        /// Two water needs are equal when they have the same identifier
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A null argument is never equal.
            if (null == obj)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Equality uses only ID, and any subclass instance passes the type test. Unsaved
            // instances (ID 0) are equal only to themselves.
            if (obj is WaterNeeds && this.ID != 0 && ((WaterNeeds)obj).ID == this.ID)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Override of the default GetHashCode Method, consistent with Equals
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this.ID != 0 ? this.ID.GetHashCode() : base.GetHashCode();
        }
        #endregion

	}//end WaterNeeds
}//end CalviNor.HydraulicStructures.Domain.IrrigationNetwork namespace
