/*
 * Joined-subclass alert that adds an RLi threshold and a minimum duration, and is active from
 * construction.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using NHibernate.Mapping.Attributes;

	[JoinedSubclass( ExtendsType = typeof( LeakageAlertAnalyser ) )]
	[Key( Column = "ID" )]
	public class MassBalanceAlert : LeakageAlertAnalyser
	{
		public MassBalanceAlert()
		{
			Active = true;
		}

		[Property]
		public virtual double TresholdRLi { get; set; }

		[Property]
		public virtual double MinimumDuration { get; set; }
	}
}
