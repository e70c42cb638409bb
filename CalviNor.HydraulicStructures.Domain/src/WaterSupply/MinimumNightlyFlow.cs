/*
 * Unmapped container for the results of a minimum night flow calculation, grouping input and loss
 * time series, four consumption components and three scalar results.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using CalviNor.Shared.Domain;

	public class MinimumNightlyFlow
	{
		public virtual TimeSeries SystemInputVolume { get; set; }
		public virtual TimeSeries AuthorizedConsumption { get; set; }
		public virtual MinimumNightlyFlowComponent BilledMetered { get; set; }
		public virtual MinimumNightlyFlowComponent BilledUnmetered { get; set; }
		public virtual MinimumNightlyFlowComponent UnbilledMetered { get; set; }
		public virtual MinimumNightlyFlowComponent UnbilledUnmetered { get; set; }
		public virtual TimeSeries BilledAuthorizedConsumption { get; set; }
		public virtual TimeSeries UnauthorizedConsumption { get; set; }
		public virtual TimeSeries MeteringInaccuracies { get; set; }
		public virtual TimeSeries ApparentLosses { get; set; }
		public virtual TimeSeries RealLosses { get; set; }
		public virtual TimeSeries ObservedPressure { get; set; }
		public virtual TimeSeries CoeficientRealLossesSystemInputVolume { get; set; }

		public MinimumNightlyFlow()
		{
			// Only the four components are created here, and their own series start out null.
			// Every TimeSeries property on this class stays null until it is assigned.
			BilledMetered = new MinimumNightlyFlowComponent();
			UnbilledMetered = new MinimumNightlyFlowComponent();
			BilledUnmetered = new MinimumNightlyFlowComponent();
			UnbilledUnmetered = new MinimumNightlyFlowComponent();
		}

		public double NightlyLeakFlow { get; set; }

		public double Fnd { get; set; }

		public double DailyRealLossVolume { get; set; }
	}
}
