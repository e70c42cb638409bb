/*
 * A price row of an EnergyTariff, holding an active-power value for one pair of daylight-saving
 * period and tariff schedule type. Both are typed with enums nested in EnergyTariffSchedule. The
 * two description properties go through EnergyTariffSchedule's static converters, so their string
 * forms and accepted spellings match that class. It is the many side of
 * EnergyTariff.EnergyTariffPrices, and both sides use the ENERGY_TARIFF_PRICE_ID column.
 */
using NHibernate.Mapping.Attributes;

using System.ComponentModel;
using System.Security.Permissions;

using Description=NHibernate.Mapping.Attributes.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true)]
    public class EnergyTariffPrice
    {
        [Id(Name = "ID"), Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Owning tariff; this side writes the foreign key because the tariff's bag is inverse.
        /// EnergyTariff.AddEnergyTariffPrice sets it.
        /// </summary>
        [ManyToOne(Column = "ENERGY_TARIFF_PRICE_ID", ClassType = typeof(EnergyTariff))]
        public virtual EnergyTariff EnergyTariff { get; set; }

        [Property]
        public virtual EnergyTariffSchedule.DaylightSavingTimePeriodTypes DayLightSavingPeriodType { get; set; }

        public virtual string DayLightSavingPeriodTypeDescription
        {
            get { return EnergyTariffSchedule.GetDaylightSavingTimePeriodTypeDescription(DayLightSavingPeriodType); }
            // Unknown or null text throws NotImplementedException from the converter.
            set { DayLightSavingPeriodType = EnergyTariffSchedule.GetDaylightSavingTimePeriodTypeValue(value); }
        }

        [Property]
        public virtual EnergyTariffSchedule.EnergyTariffScheduleTypes EnergyTariffScheduleType { get; set; }

        public virtual string EnergyTariffScheduleTypeDescription
        {
            get { return EnergyTariffSchedule.GetEnergyTariffScheduleTypeTypeDescription(EnergyTariffScheduleType); }
            // Only "Super Vazio", "Vazio Normal", "Ponta" and "Cheias" are accepted here.
            set { EnergyTariffScheduleType = EnergyTariffSchedule.GetEnergyTariffScheduleTypeValue(value); }
        }

        [Property]
        public virtual double ActivePower { get; set; }

        public EnergyTariffPrice()
        {

        }

        /// <summary>
        /// Does not set EnergyTariff; the price gets its owner when it is passed to
        /// AddEnergyTariffPrice.
        /// </summary>
        public EnergyTariffPrice(EnergyTariffSchedule.DaylightSavingTimePeriodTypes dayLightSavingPeriod, EnergyTariffSchedule.EnergyTariffScheduleTypes energyTariffScheduleType, double activePower)
        {
            this.DayLightSavingPeriodType = dayLightSavingPeriod;
            this.EnergyTariffScheduleType = energyTariffScheduleType;
            this.ActivePower = activePower;
        }
    }
}
