/*
 * Holds a time series of energy values for one connector in one simulation scenario. EnergyBalance
 * owns a list of EnergyBalanceValue points, and each point carries a timestamp, a number and a
 * back-reference to its owner. Neither class has NHibernate mapping attributes.
 */
using CalviNor.Shared.Domain;

using System.Collections.Generic;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    public class EnergyBalance 
    {
        public virtual WaterObjectConnector Connector { get; set; }

        public virtual SimulationScenario Scenario { get; set; }

        public virtual IList<EnergyBalanceValue> Values { get; set; }

        public EnergyBalance()
        {
            this.Values = new List<EnergyBalanceValue>();
        }

        /// <summary>
        /// Also sets the back-reference, so the value knows its owner; adding straight to Values
        /// skips that link.
        /// </summary>
        public virtual void AddValues(EnergyBalanceValue value)
        {
            this.Values.Add(value);
            value.EnergyBalance = this;
        }
    }

    public class EnergyBalanceValue
    {
        public virtual System.DateTime Instant { get; set; }

        public virtual double Value { get; set; }

        public virtual EnergyBalance EnergyBalance { get; set; }

        public EnergyBalanceValue()
        {
        }

        public EnergyBalanceValue(System.DateTime date, double value)
        {
            this.Instant = date;
            this.Value = value;
        }
    }
}
