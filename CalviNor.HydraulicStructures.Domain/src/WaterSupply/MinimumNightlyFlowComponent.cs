/*
 * Holds one consumption category split into domestic, commerce and service, and industry series,
 * and sums them into a total series.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using CalviNor.Shared.Domain;
	
	public class MinimumNightlyFlowComponent
	{

		public virtual TimeSeries TotalConsumption { get; set; }

		public virtual TimeSeries DomesticConsumptions { get; set; }

		public virtual TimeSeries CommerceAndServiceConsumptions { get; set; }

		public virtual TimeSeries IndustryConsumptions { get; set; }

		/// <summary>
		/// Overwrites TotalConsumption in place, entry by entry. TotalConsumption must already hold
		/// values, and each part needs at least as many. For example, 2 + 1 + 0.5 gives 3.5 at that
		/// index.
		/// </summary>
		public void CalculateTotal()
		{
			for (int s = 0; s < TotalConsumption.Values.Count; s++)
			{
				TotalConsumption.Values[s].Value = DomesticConsumptions.Values[s].Value + CommerceAndServiceConsumptions.Values[s].Value + IndustryConsumptions.Values[s].Value;
			}
		}
	}
}
