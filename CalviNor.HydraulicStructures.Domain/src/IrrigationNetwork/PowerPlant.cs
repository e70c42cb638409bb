/*
 * Connector entity for a power plant: a joined subclass of WaterObjectConnector that owns Turbines
 * and implements IEnergy. The constructor turns on time-series writing and zeroes the energy and
 * cost accumulators. Hidden properties hold the turbined flow, an energy price series and the
 * tariff name. ActiveTurbines is a filtered view over Turbines, and AddTurbine sets each turbine's
 * PowerPlant back-reference.
 */
using CalviNor.Generic;
using CalviNor.LogicalTests.Domain;
using CalviNor.Shared.Domain;

using NHibernate.Mapping.Attributes;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Description = System.ComponentModel.DescriptionAttribute;


namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [JoinedSubclass(ExtendsType = typeof(WaterObjectConnector), DynamicUpdate = true), Key(Column = "ID")]
    public class PowerPlant : WaterObjectConnector, IEnergy
    {
        /// <summary>
        /// Inverse bag, so the link is written from the Turbine side, which AddTurbine sets.
        /// </summary>
        [Bag(Name = "Turbines", Cascade = "all-delete-orphan", Inverse = true), Key(1, Column = "TURBINE_ID"), OneToMany(2, ClassType = typeof(Turbine)), Browsable(false)]
        public virtual IList<Turbine> Turbines { get; set; }

        [DisplayName("Active Turbines"), TypeConverter(typeof(ListConverter<Turbine>)), @Description("The turbines inside of the Power Plant")]
        public virtual IList<Turbine> ActiveTurbines
        {
            // Returns a new list of Active turbines on each call, so adding to it leaves Turbines
            // unchanged. For example, three turbines with one Active give a one-element list.
            get { return (from x in this.Turbines where (x.TurbineStatusType == Turbine.TurbineStatusTypes.Active) select x).ToList<Turbine>(); }
        }

        [Browsable(false)]
        public virtual double AccumlateEnergyKWh { get; set; }

        [Browsable(false)]
        public virtual double AccumulateEnergyEuros { get; set; }

        [Browsable(false)]
        public virtual TimeSeries EnergyPricesSeries { get; set; }

        [Browsable(false)]
        public virtual double CurrentTurbinedFlow { get; set; }

        [Browsable(false)]
        public virtual bool ExternalReforcingOn { get; set; }


        [Browsable(false)]
        public virtual string EnergyTariffName { get; set; }

        public PowerPlant()
        {
            this.Turbines = new List<Turbine>();
            this.WriteTimeSeries = true;

            this.AccumulateEnergyEuros = 0;
            this.AccumlateEnergyKWh = 0;
        }

        public PowerPlant(string name)
            : this()
        {
            this.Name = name;
        }

        public virtual  void AddTurbine(Turbine value)
        {
            this.Turbines.Add(value);
            value.PowerPlant = this;
        }
    }
}
