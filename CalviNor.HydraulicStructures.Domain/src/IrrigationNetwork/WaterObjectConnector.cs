using System;
using CalviNor.Generic;
using NHibernate.Mapping.Attributes;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>
	/// Represents a general <see cref="WaterStructure"/> used to
	/// connect two <see cref="WaterContainer">WaterContainers</see>
	/// This object is mapped in DB as <code>HS_WATEROBJECTCONNECTOR</code> and
	/// extends the <see cref="WaterStructure">WaterStructure</see>.
	/// </summary>
	[Serializable]
	[JoinedSubclass(Table = "HS_WATEROBJECTCONNECTOR", ExtendsType = typeof(WaterStructure), DynamicUpdate = true)]
	[Key(Column = "ID")]
	public abstract class WaterObjectConnector : WaterStructure
	{
        #region Properties

        /// <summary>The water container from which the water is coming.</summary>
		[ManyToOne(Column = "WATERCONTAINER_FROM_ID", ClassType = typeof(WaterContainer), Cascade = "save-update")]
		public virtual WaterContainer From { get; set; }

		/// <summary>The water container at which the flow will arrive.</summary>
		[ManyToOne(Column = "WATERCONTAINER_TO_ID", ClassType = typeof(WaterContainer), Cascade = "save-update")]
		public virtual WaterContainer To { get; set; }

        /// <summary>Defines the type of connector.</summary>
        /// <keys>{"AutomaticGate", "ManualGate", "PumpingStation", "PowerPlant", "FreeFlow"}</keys>
		[Property]
		[Browsable(false)]
		public virtual ConnectorTypes ConnectorType { get; set; }

		/// <summary>
		/// Hidden and unmapped. These are the latest and previous flows of the run, kept public for
		/// the calculation.
		/// </summary>
		[Browsable(false)]
		public virtual double CurrentFlowNew { get; set; }

		[Browsable(false)]
		public virtual double CurrentFlowOld { get; set; }

        /// <summary>
        /// Asociated EnergyTariff for this connector( if it is a PumpingStation or a PowerPlant).
        /// </summary>
        [ManyToOne(Column = "ENERGY_TARIFF_ID", ClassType = typeof(EnergyTariff), Cascade = "save-update" )]
        public virtual EnergyTariff EnergyTariff { get; set; }

        /// <summary>
        /// Outputs time series if true
        /// </summary>
        public virtual bool WriteTimeSeries { get; set; }

		#endregion

		#region Nested ConnectorTypes Enumeration
		/// <summary>
		/// Stored as an integer through ConnectorType. Keep the numbers fixed for existing rows.
		/// </summary>
		public enum ConnectorTypes
		{
			AutomaticGate = 1,
			ManualGate = 2,
			PumpingStation = 3,
			PowerPlant = 4,
			FreeFlow = 5
        }
        #endregion

        #region Methods
        /// <summary>
        /// Return a string with the instance name
        /// </summary>
        /// <returns>string of the water object connector</returns>
        public override string ToString()
        {
            // Both ends are needed for the "From - To" form, for example "Upper - Lower". A null
            // Name on either end shows as empty text.
            if (From != null && To != null)
            {
                return From.ToString() + " - " + To.ToString();
            }
            
            // Falls back to WaterStructure.ToString, which returns Name.
            return base.ToString();
        }
        #endregion
    }
}
