using System;
using System.ComponentModel;
using CalviNor.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;


namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>
	/// Represents a general water consumer, used to fetch water from
	/// the water network, with a specific flow. It is possible to assign
	/// a time series from which the flow is consumed.
	/// </summary>
	[JoinedSubclass(Table = "HS_WATERCONSUMER", ExtendsType = typeof(WaterStructure), DynamicUpdate = true)]
	[Key(Column = "ID")]
	public abstract class WaterConsumer : WaterStructure
	{
		#region Associations
		/// <summary>
		/// The water container where the water is consumed from.
		/// This association is a sub-set of the Outflow "water collection"
		/// of the Source
		/// </summary>
		[ManyToOne(Column = "WATERCOINTAINER_SOURCE_ID", ClassType = typeof(WaterContainer))]
		public virtual WaterContainer Source { get; set; }

        #endregion

        #region Properties
        /// <summary>Defines the type of water consumer: Generic, AgricultureConsumer or ReservoirReforce.</summary>
        /// <keys>{"Generic", "AgricultureConsumer", "ReservoirReforce"}</keys>
		[Property]
		public virtual WaterConsumerTypes WaterConsumerType { get; set; }

		/// <summary>The flow time series from which the water is consumed</summary>
		[ManyToOne(Column = "FLOW_SERIES_ID", ClassType = typeof(TimeSeries))]
		[Browsable(false)]
		public virtual TimeSeries FlowTimeSeries { get; set; }

        /// <summary>Flow time series information.</summary>
        /// <unit>m³/s</unit>
	    public virtual TimeSeriesInformation FlowTimeSeriesInfo { get; set; }

        /// <summary>
        /// Private and without a mapping attribute, so never stored. Together with the old value it
        /// holds the last two flows passed to SetNewFlow.
        /// </summary>
        [Browsable(false)]
        private double CurrentFlowNew { get; set; }

        [Browsable(false)]
        private double CurrentFlowOld { get; set; }

        /// <summary>Current flow</summary>
        /// <unit>m³/s</unit>
	    [Browsable(false)]
	    public virtual double CurrentFlow
	    {
	        // Mean of the last two flows. SetNewFlow(4) then SetNewFlow(6) gives (4 + 6) / 2 = 5.
	        // On a fresh consumer a single SetNewFlow(4) gives (0 + 4) / 2 = 2.
	        get { return (this.CurrentFlowOld + this.CurrentFlowNew)/2; }
	    }
        #endregion

        #region Constructors
        public WaterConsumer()
        {
            // Both start at zero, so CurrentFlow reports half of the first flow set.
            this.CurrentFlowNew = 0.0;
            this.CurrentFlowOld = 0.0;
            FlowTimeSeriesInfo = new TimeSeriesInformation(); 
        }
        #endregion

        #region Types
        /// <summary>
        /// Enumeration defining the types of <see cref="WaterConsumer"/> enumeration.
        /// </summary>
        public enum WaterConsumerTypes
		{
			/// <summary>
			/// Stored as an integer through WaterConsumerType. The numbers must stay fixed for
			/// existing rows.
			/// </summary>
			GenericConsumer = 1,
			AgricultureConsumer = 2,
			ReservoirReforce = 3
		}
        #endregion

        /// <summary>
        /// Gives the display text for a consumer type. Any value without a case, including a new
        /// enum member, throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetConsumerTypeName(WaterConsumerTypes waterConsumerTypes)
	    {
	        switch (waterConsumerTypes)
	        {
	            case WaterConsumerTypes.GenericConsumer:
	                return "Generic";
                case WaterConsumerTypes.AgricultureConsumer:
                    return "Agriculture"; 
                case WaterConsumerTypes.ReservoirReforce:
                    return "Reservoir Reforce";
	            default:
	                throw new ArgumentOutOfRangeException("waterConsumerTypes");
	        }
	    }

	    /// <summary>
	    /// Order matters: the previous new flow must be copied to old before it is overwritten,
	    /// otherwise both would hold newFlow.
	    /// </summary>
	    public virtual void SetNewFlow(double newFlow)
	    {
	        this.CurrentFlowOld = this.CurrentFlowNew;
            this.CurrentFlowNew = newFlow;
	    }
	}
}
