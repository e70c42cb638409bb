/*
 * Persisted record of a single leakage detection run, holding its start and end instants, a
 * status, a simulation type, the system name and whether it was periodic. Only ErrorCode has
 * logic, which keeps its text within the column limit.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using System;
	using NHibernate.Mapping.Attributes;

	[Class( DynamicUpdate = true )]
	public class LeakageDetectionSimulation
	{
		public enum ExecutionStatuses
		{
			InProgress,
			Finished
		}

		public enum SimulationTypes
		{
			MassBalance,
			MinimumNighlyFlow
		}
		
		[Id( Name = "ID" )]
		[Generator( 1, Class = "native" )]
		public virtual long ID { get; set; }

		[Property]
		public virtual DateTime StartInstant { get; set; }

		[Property]
		public virtual DateTime EndInstant { get; set; }

		/// <summary>
		/// Initialised to an empty string, so ErrorCode never returns null.
		/// </summary>
		private string _errorCode = "";
		[Property( Length = 4000, NotNull = false )]
		public virtual string ErrorCode
		{
			get
			{
				return _errorCode;
			}
			set
			{
				// Values are cut to at most 4000 characters to match the mapped Length. For
				// example, a 5000-character message keeps its first 4000, and a null value is
				// stored as an empty string.
				if (value != null)
				{
					_errorCode = value.Substring( 0, Math.Min( value.Length, 4000 ) );
				}
				else
				{
					_errorCode = string.Empty;
				}
			}
		}

		[Property]
		public virtual ExecutionStatuses ExecutionStatus { get; set; }

		public LeakageDetectionSimulation()
		{

		}

		[Property ]
		public virtual SimulationTypes SimulationType { get; set; }

		[Property]
		public virtual string WaterSupplySystemName { get; set; }

		[Property]
		public virtual bool PeriodicRun { get; set; }
	}
}
