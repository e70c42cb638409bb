/*
 * Holds sewer mass-balance figures for one area: time series for billed metered consumption and
 * drainage input and output, plus current scalar values. Under DataContract only Area and
 * CurrentBilledMeteredConsumption are serialized, because the time series are ignored and the last
 * three properties carry no DataMember.
 */
using System;
using System.Runtime.Serialization;
using CalviNor.Shared.Domain;

namespace CalviNor.HydraulicStructures.Domain.Sewer
{
    [Serializable]
    [DataContract]
    public class MassBalanceSewer
    {
        [DataMember]
        public virtual string Area { get; set; }
        [IgnoreDataMember]
        public virtual TimeSeries BilledMeteredConsumption { get; set; }
        [IgnoreDataMember]
        public virtual TimeSeries DrainageInput { get; set; }
        [IgnoreDataMember]
        public virtual TimeSeries DrainageOutput { get; set; }
        [DataMember]
        public virtual double CurrentBilledMeteredConsumption { get; set; }

        public virtual double DrainageFactor { get; set; }
        public virtual double CurrentDrainageInput { get; set; }
        public virtual double CurrentDrainageOutput { get; set; }
    }
}
