/*
 * Joined-subclass alert that adds a maximum Qi threshold and a minimum duration, and is active
 * from construction.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using NHibernate.Mapping.Attributes;

	[JoinedSubclass( ExtendsType = typeof( LeakageAlertAnalyser ) )]
	[Key( Column = "ID" )]
	public class MinimumNightlyFlowAlert : LeakageAlertAnalyser
	{
		public MinimumNightlyFlowAlert()
		{
            Active = true;
		}

		[Property]
		public virtual double MaximumTresholdQi { get; set; }

		[Property]
		public virtual double MinimumDuration { get; set; }
	}
}
