/*
 * Abstract persisted base for leakage alerts, holding an activation flag, a schedule expression, a
 * look-back span in days and a recipient. MassBalanceAlert and MinimumNightlyFlowAlert extend it
 * as joined subclasses that share its ID.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using NHibernate.Mapping.Attributes;

	[Class( DynamicUpdate = true )]
	public abstract class LeakageAlertAnalyser
	{
		protected LeakageAlertAnalyser()
		{
		}

		[Id( Name = "ID" )]
		[Generator( 1, Class = "native" )]
		public virtual long ID { get; set; }

		[Property]
		public virtual bool Active { get; set; }

		[Property]
		public virtual string Description { get; set; }

		[Property]
		public virtual double DaysBackwards { get; set; }

		[Property]
		public virtual string CronExpression { get; set; }

		[Property]
		public virtual string AlertRecipient { get; set; }

		/// <summary>
		/// NotNull means an alert must be attached to a water supply system before it is saved.
		/// </summary>
		[ManyToOne( Column = "WATERSUPPLYSYSTEM_ID", ClassType = typeof( WaterSupplySystem ), NotNull = true )]
		public virtual WaterSupplySystem WaterSupplySystem { get; set; }
	}
}
