/*
 * MassBalance is a plain data holder for one water balance. It holds nineteen TimeSeries, a double
 * total for eighteen of them, and a few indicator, count and night-flow numbers. It has no methods
 * and no constructor, so every series starts null and every number starts at zero until a caller
 * fills them. Nothing keeps a series and its scalar counterpart in agreement. A data contract
 * round trip keeps only the DataMember members and brings the series back null.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using System;
	using System.Runtime.Serialization;
	using CalviNor.Shared.Domain;

	/// <summary>
	/// Only the Current* scalar totals and the night values are serialized; the time series are
	/// excluded by IgnoreDataMember.
	/// </summary>
	[Serializable]
	[DataContract]
	public class MassBalance
	{
		/// <summary>
		/// Each series in this block except CoeficientRealLosesBySystemInputVolume has a
		/// Current-prefixed double counterpart further down, and that counterpart is serialized in
		/// its place.
		/// </summary>
		[IgnoreDataMember]
		public virtual TimeSeries SystemInputVolume { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries AuthorizedConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries BilledAuthorizedConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries BilledMeteredConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries BilledUnmeteredConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries UnbilledAuthorizedConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries UnbilledMeteredConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries UnbilledUnmeteredConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries ApparentLosses { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries UnauthorizedConsumption { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries MeteringInaccuracies { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries RealLosses { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries LeakageOnTransmissionOrDistributionMains { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries LeakageAndOverflowsAtStorageTanks { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries LeakageOnServiceConnectionsUpToPointOfCustomerMetering { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries RevenueWater { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries NonRevenueWater { get; set; }

		/// <summary>
		/// This is the only series with no Current scalar counterpart, so none of its content
		/// survives serialization.
		/// </summary>
		[IgnoreDataMember]
		public virtual TimeSeries CoeficientRealLosesBySystemInputVolume { get; set; }

		[IgnoreDataMember]
		public virtual TimeSeries WaterLosses { get; set; }

		/// <summary>
		/// Despite the Current prefix, these two annual volumes are outside the data contract, so
		/// they come back as zero after a round trip.
		/// </summary>
		[IgnoreDataMember]
		public virtual double CurrentAnnualVolumeOfRealLossesServiceConnections { get; set; }

		[IgnoreDataMember]
		public virtual double CurrentAnnualVolumeOfRealLossesPipeLength { get; set; }

        /// <summary>
        /// These members are not virtual, unlike the neighbouring ones.
        /// </summary>
        [IgnoreDataMember]
        public double UnavoidableAverageRealLosses { get; set; }

        [IgnoreDataMember]
        public double InfrastructureLeakageIndex { get; set; }

        [IgnoreDataMember]
        public double CostOfRealLosses { get; set; }

		/// <summary>
		/// DataMember sets no Name or Order here, so the property name becomes the contract name.
		/// Renaming one of these properties stops older serialized data from filling it.
		/// </summary>
		[DataMember]
		public virtual double CurrentSystemInputVolume { get; set; }

		[DataMember]
		public virtual double CurrentAuthorizedConsumption { get; set; }

		[DataMember]
		public virtual double CurrentBilledAuthorizedConsumption { get; set; }

		[DataMember]
		public virtual double CurrentBilledMeteredConsumption { get; set; }

		[DataMember]
		public virtual double CurrentBilledUnmeteredConsumption { get; set; }

		[DataMember]
		public virtual double CurrentUnbilledAuthorizedConsumption { get; set; }

		[DataMember]
		public virtual double CurrentUnbilledMeteredConsumption { get; set; }

		[DataMember]
		public virtual double CurrentUnbilledUnmeteredConsumption { get; set; }

		[DataMember]
		public virtual double CurrentWaterLosses { get; set; }

		[DataMember]
		public virtual double CurrentApparentLosses { get; set; }

		[DataMember]
		public virtual double CurrentUnauthorizedConsumption { get; set; }

		[DataMember]
		public virtual double CurrentMeteringInaccuracies { get; set; }

		[DataMember]
		public virtual double CurrentRealLosses { get; set; }

		[DataMember]
		public virtual double CurrentLeakageOnTransmissionOrDistributionMains { get; set; }

		[DataMember]
		public virtual double CurrentLeakageAndOverflowsAtStorageTanks { get; set; }

		[DataMember]
		public virtual double CurrentLeakageOnServiceConnectionsUpToPointOfCustomerMetering { get; set; }

		[DataMember]
		public virtual double CurrentRevenueWater { get; set; }

		[DataMember]
		public virtual double CurrentNonRevenueWater { get; set; }

		/// <summary>
		/// Not part of the data contract, so they are lost in a serialization round trip.
		/// </summary>
		[IgnoreDataMember]
		public double CurrentMinimumInput { get; set; }

		[IgnoreDataMember]
		public double CurrentMinimumConsumption { get; set; }

		/// <summary>
		/// The two consumer counts are plain ints and, like the minimum values above, are not
		/// serialized.
		/// </summary>
		[IgnoreDataMember]
		public int NumberConsumersTelemetry { get; set; }

		[IgnoreDataMember]
		public int NumberConsumers { get; set; }

		/// <summary>
		/// These three night losses and the night-day factor are serialized, although unlike the
		/// totals above they are not virtual.
		/// </summary>
		[DataMember]
		public double CurrentNightLosses1 { get; set; }

		[DataMember]
		public double CurrentNightLosses2 { get; set; }

		[DataMember]
		public double CurrentNightLosses3 { get; set; }

		[DataMember]
		public double CurrentNightDayFactor { get; set; }
	}
}
