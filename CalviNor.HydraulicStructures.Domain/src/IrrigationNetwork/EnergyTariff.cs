/*
 * Models an electricity tariff as an NHibernate entity: a voltage-level type, contracted power,
 * peak-hour power, a fixed term, reactive power figures and a list of EnergyTariffPrice rows. The
 * static helpers convert between the enum and Portuguese display text, and
 * EnergyTariffTypeDescription wraps them so the type can be read and written as text.
 * AddEnergyTariffPrice sets each price's back-reference, which is what persists the link because
 * the bag is the inverse side.
 */
using NHibernate.Mapping.Attributes;

using System;
using System.Collections.Generic;

using Description = System.ComponentModel.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true)]
    public class EnergyTariff 
    {

        public enum EnergyTariffTypes
        {
            AT = 1,
            MT = 2
        }

        /// <summary>
        /// Accepts the full Portuguese name or the short code, matched exactly and
        /// case-sensitively. For example "MT" and "Média Tensão" both give MT, while "mt" or null
        /// throws NotImplementedException.
        /// </summary>
        public static EnergyTariffTypes GetEnergyTariffTypeValue(string name)
        {
            switch (name)
            {
                case "Alta Tensão":
                case "AT":
                    return EnergyTariffTypes.AT;

                case "Média Tensão":
                case "MT":
                    return EnergyTariffTypes.MT;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the long names, which GetEnergyTariffTypeValue accepts, so a value round-trips;
        /// an undefined enum value throws.
        /// </summary>
        public static string GetEnergyTariffTypeDescription(EnergyTariffTypes type)
        {
            switch (type)
            {
                case EnergyTariffTypes.AT:
                    return "Alta Tensão";

                case EnergyTariffTypes.MT:
                    return "Média Tensão";

                default:
                    throw new NotImplementedException();
            }
        }

        [Id(Name = "ID"), Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual EnergyTariffTypes EnergyTariffType {  get; set; }

        /// <summary>
        /// Not mapped; reads and writes EnergyTariffType through the two converters, so unknown
        /// text in the setter throws.
        /// </summary>
        public virtual string EnergyTariffTypeDescription
        {
            get { return GetEnergyTariffTypeDescription(EnergyTariffType); }
            set { EnergyTariffType = GetEnergyTariffTypeValue(value); }
        }

        [Property]
        public virtual double ContractedPower { get; set; }

        [Property]
        public virtual double PowerPeakHours { get; set; }

        [Property]
        public virtual double FixTerm { get; set; }

        /// <summary>
        /// Has no [Property], so it is not persisted, unlike the other power values.
        /// </summary>
        public virtual double ActivePower { get; set; }

        /// <summary>
        /// Inverse bag: the price's EnergyTariff reference writes the ENERGY_TARIFF_PRICE_ID
        /// column, and all-delete-orphan deletes prices that are removed from this list.
        /// </summary>
        [Bag(Name = "EnergyTariffPrices", Cascade = "all-delete-orphan", Inverse = true), Key(1, Column = "ENERGY_TARIFF_PRICE_ID"), OneToMany(2, ClassType = typeof(EnergyTariffPrice))]
        public virtual IList<EnergyTariffPrice> EnergyTariffPrices { get; set; }

        [Property]
        public virtual double ReactivePowerProvided { get; set; }

        [Property]
        public virtual double ReactivePowerReceived { get; set; }

        public EnergyTariff()
        {
            this.EnergyTariffPrices = new List<EnergyTariffPrice>();
            // Without this the enum would be 0, which matches no case, and the
            // EnergyTariffTypeDescription getter would throw.
            this.EnergyTariffType = EnergyTariffTypes.AT;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the price list exists before the type is
        /// overwritten.
        /// </summary>
        public EnergyTariff(string name, EnergyTariffTypes energyTariff) : this()
        {
            this.Name = name;
            this.EnergyTariffType = energyTariff;
        }

        public virtual void AddEnergyTariffPrice(EnergyTariffPrice value)
        {
            this.EnergyTariffPrices.Add(value);
            value.EnergyTariff = this;
        }

        public virtual void RemoveEnergyTariffPrice(EnergyTariffPrice value)
        {
            // Removes the price from the list only, leaving the price's EnergyTariff reference as
            // it was.
            this.EnergyTariffPrices.Remove(value);
        }

        public override string ToString()
        {
            // Falls back to the default type name when Name is null.
            if (this.Name != null)
                return this.Name;

            return base.ToString();
        }
    }
}
