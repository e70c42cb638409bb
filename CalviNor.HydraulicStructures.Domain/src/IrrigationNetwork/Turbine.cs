using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalviNor.Generic;
using CalviNor.LogicalTests.Domain;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
	/// <summary>The turbine structure inherits from the general water structure.</summary>
	[JoinedSubclass(Table = "HS_TURBINE", ExtendsType = typeof(WaterStructure), DynamicUpdate = true)]
	[Key(Column = "ID")]
	[Serializable]
	public class Turbine : WaterStructure, IManageableObject
	{
		/// <summary>
		/// Hidden from property editors and carries no mapping attribute here, unlike the
		/// efficiency bag below.
		/// </summary>
		[Browsable(false)]
		public virtual IList<EnergyBalance> EnergyBalances { get; set; }

		#region Properties
        /// <summary>Flow that leads to the nominal energy production.</summary>
		/// <unit>m³/s</unit>
		[Property]
		public virtual double NominalFlow { get; set; }

        /// <summary>Hydraulic height that leads to the nominal energy production.</summary>
		/// <unit>m</unit>
		[Property]
		public virtual double NominalHeight { get; set; }

        /// <summary>Axis level of the turbine.</summary>
		/// <unit>m</unit>
		[Property]
		public virtual double AxisLevel { get; set; }

        /// <summary>Defines the current status of the turbine: "active", "reserve" or "undefined".</summary>
        /// <keys>{"Active", "Reserve", "Undefined"}</keys>
		[Property]
		public virtual TurbineStatusTypes TurbineStatusType { get; set; }

        /// <summary>Defines the current type of the turbine: "Kaplan", "Francis" or "Pelton".</summary>
        /// <keys>{"Kaplan", "Francis", "Pelton"}</keys>
		[Property]
		public virtual TurbineTypes TurbineType { get; set; }

        /// <summary>Efficiency in [%] function by flow.</summary>
		[Bag(0, Name = "TurbineEfficiencies", Inverse = true, Cascade = "all-delete-orphan")]
		[Key(1, Column = "TURBINEEFFICENCY_ID")]
		[OneToMany(2, ClassType = typeof(TurbineEfficency))]
		[Browsable(false)]
		public virtual IList<TurbineEfficency> TurbineEfficiencies { get; set; }

		/// <summary>
		/// Together with the stop condition and the optimization values below, this satisfies
		/// IManageableObject.
		/// </summary>
		[Browsable(false)]
		public virtual LogicalTest StartOperationCondition { get; set; }

		[Browsable(false)]
		public virtual LogicalTest StopOperationCondition { get; set; }

	    /// <summary>Defines the current status of the turbine: "working" or "stopped".</summary>
        /// <keys>{"Working", "Stopped"}</keys>
		[Browsable(false)]
		public virtual TurbineStates TurbineState { get; set; }

		/// <summary>
		/// Not mapped. This is runtime state of the current calculation and is not stored with the
		/// turbine.
		/// </summary>
		[Browsable(false)]
		public virtual double CurrentEnergyProduction { get; set; }

		[ManyToOne(Column = "TURBINE_ID", ClassType = typeof(PowerPlant))]
		[Browsable(false)]
		public virtual PowerPlant PowerPlant { get; set; }

		/// <summary>Indicates if the turbine status was obtained by an optimization procedure.</summary>
        /// <keys>{True; False}</keys>
		[Browsable(false)]
		public virtual bool IsOptimized { get; set; }

        /// <summary>Calculated optimized flow within the optimization procedure.</summary>
		/// <unit>m³/s</unit>
		[Browsable(false)]
		public virtual double OptimizedFlow { get; set; }

        /// <summary>Calculated optimized water level within the optimization procedure.</summary>
		/// <unit>m</unit>
		[Browsable(false)]
		public virtual double OptimizedLevel { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Both lists are created here so the Add methods work on a new turbine before anything is
		/// loaded or saved.
		/// </summary>
		public Turbine()
		{
			this.EnergyBalances = new List<EnergyBalance>();
			this.TurbineEfficiencies = new List<TurbineEfficency>();
		}
		#endregion

		#region Methods

        #region Efficiency
		/// <summary>Add the turbine calculated efficiency.
        /// </summary>
		public virtual void AddTurbineEfficiency(TurbineEfficency turbineEfficency)
		{
			// The efficiency bag is inverse, so NHibernate writes the foreign key from the
			// efficiency's Turbine side. Without the assignment below, the link would be lost on
			// save.
			this.TurbineEfficiencies.Add(turbineEfficency);
			turbineEfficency.Turbine = this;
		}
		#endregion        

		#endregion

		#region Nested enum

		/// <summary>
		/// This enum is not mapped because TurbineState has no Property attribute. It is only
		/// run-time state.
		/// </summary>
		public enum TurbineStates
		{
			Working = 1,
			Stopped = 2
		}

		/// <summary>
		/// Stored as an integer through TurbineStatusType. Keep the numbers fixed: renumbering
		/// changes the meaning of existing rows. The gap up to 99 leaves room for new states.
		/// </summary>
		public enum TurbineStatusTypes
		{
			Active = 1,
			Reserve = 2,
			Undefined = 99
		}

		/// <summary>
		/// The numbering differs from the order of the documented keys. Stored rows depend on the
		/// numbers, not on that order.
		/// </summary>
		public enum TurbineTypes
		{
			Francis = 1,
			Kaplan = 2,
			Pelton = 3
		}

	    #endregion
	}
}
