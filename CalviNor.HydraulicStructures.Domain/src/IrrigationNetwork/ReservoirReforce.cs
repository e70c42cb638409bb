/*
 * WaterConsumer for a reservoir reinforcement over a StartDate–EndDate window, with a total volume
 * and an AccumulatedVolume that starts at zero. It has no mapping attributes.
 */
using CalviNor.Shared.Domain;

using System;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    public class ReservoirReforce : WaterConsumer
    {
        public virtual DateTime StartDate { get; set; }

        public virtual DateTime EndDate { get; set; }

        public virtual double TotalVolume { get; set; }

        /// <summary>
        /// The same volume in hm³: one hm³ is 1,000,000 m³, so setting 2.5 stores 2,500,000 in
        /// TotalVolume.
        /// </summary>
        public virtual double TotalVolumeHm3
        {
            get { return TotalVolume / 1000000; }
            set { this.TotalVolume = value * 1000000; }
        }

        public virtual double AccumulatedVolume { get; set; }

        public ReservoirReforce()
        {
            this.WaterConsumerType = WaterConsumerTypes.ReservoirReforce;
            this.AccumulatedVolume = 0;
        }

        public ReservoirReforce(string name, string description) : this()
        {
            this.Name = name;
            this.Description = description;
		}
    }
}
