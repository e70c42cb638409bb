/*
 * Defines one time band of an energy tariff calendar, stored as an NHibernate entity: a day type,
 * a daylight-saving period, a tariff schedule type and a start and end time. The class also hosts
 * static converters between its enums, plus DayOfWeekTypes from CalviNor.LogicalTests.Domain, and
 * Portuguese display text; EnergyTariffPrice reuses them. Each enum property has a string
 * companion whose getter and setter go through these converters, and Text joins three of them into
 * one label for IDisplay. Every converter matches exact strings and throws NotImplementedException
 * on anything else, including null.
 */
using CalviNor.Generic;
using CalviNor.LogicalTests.Domain;

using NHibernate.Mapping.Attributes;

using System;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true), TypeConverter(typeof(ListExpandableConverter))]
    public class EnergyTariffSchedule : IDisplay
    {
        /// <summary>
        /// Values start at 1, so a default value of 0 has no description and the description
        /// getters throw on it.
        /// </summary>
        public enum DaylightSavingTimePeriodTypes
        {
            /// <summary>
            /// These Description attributes hold the same strings that
            /// GetDaylightSavingTimePeriodTypeDescription returns.
            /// </summary>
            [System.ComponentModel.Description("Horario Inverno")]
            HorarioInverno = 1,

            [System.ComponentModel.Description("Horario Verao")]
            HorarioVerao = 2
        }

        /// <summary>
        /// No member has the value 0; the converters below cover all four in both directions.
        /// </summary>
        public enum EnergyTariffScheduleTypes
        {
            HorasSuperVazio = 1,
            HorasVazioNormal = 2,
            HorasCheias = 3,
            HorasPonta = 4,
        }

        /// <summary>
        /// Accepts the full description and short forms, with or without the accent on Verão. For
        /// example "Inverno" gives HorarioInverno, while "Horario Verão" with the accent matches no
        /// case and throws.
        /// </summary>
        public static DaylightSavingTimePeriodTypes GetDaylightSavingTimePeriodTypeValue(string name)
        {
            switch (name)
            {
                case "Horario Inverno":
                case "Inverno":
                    return DaylightSavingTimePeriodTypes.HorarioInverno;

                case "Verão":
                case "Verao":
                case "Horario Verao":
                    return DaylightSavingTimePeriodTypes.HorarioVerao;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the unaccented forms, which GetDaylightSavingTimePeriodTypeValue accepts, so a
        /// description converts back to the same value.
        /// </summary>
        public static string GetDaylightSavingTimePeriodTypeDescription(DaylightSavingTimePeriodTypes type)
        {
            switch (type)
            {
                case DaylightSavingTimePeriodTypes.HorarioInverno:
                    return "Horario Inverno";

                case DaylightSavingTimePeriodTypes.HorarioVerao:
                    return "Horario Verao";

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only the short names are accepted, exact and case-sensitive; the enum member names such
        /// as "HorasPonta" throw.
        /// </summary>
        public static EnergyTariffScheduleTypes GetEnergyTariffScheduleTypeValue(string name)
        {
            switch (name)
            {
                case "Super Vazio":
                    return EnergyTariffScheduleTypes.HorasSuperVazio;

                case "Vazio Normal":
                    return EnergyTariffScheduleTypes.HorasVazioNormal;

                case "Ponta":
                    return EnergyTariffScheduleTypes.HorasPonta;

                case "Cheias":
                    return EnergyTariffScheduleTypes.HorasCheias;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Accepts "Util", "Sabado" and "Domingo", and the accented descriptions "Dia útil" and
        /// "Sábado", exactly as written. Other text throws NotImplementedException.
        /// </summary>
        public static DayOfWeekTypes GetDayOfWeekTypeValue(string name)
        {
            switch (name)
            {
                case "Util":
                case "Dia útil":
                    return DayOfWeekTypes.DiaUtil;

                case "Sabado":
                case "Sábado":
                    return DayOfWeekTypes.Sabado;

                case "Domingo":
                    return DayOfWeekTypes.Domingo;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Its output strings are exactly the ones GetEnergyTariffScheduleTypeValue accepts, so
        /// values round-trip.
        /// </summary>
        public static string GetEnergyTariffScheduleTypeTypeDescription(EnergyTariffScheduleTypes type)
        {
            switch (type)
            {
                case EnergyTariffScheduleTypes.HorasSuperVazio:
                    return "Super Vazio";

                case EnergyTariffScheduleTypes.HorasVazioNormal:
                    return "Vazio Normal";

                case EnergyTariffScheduleTypes.HorasPonta:
                    return "Ponta";

                case EnergyTariffScheduleTypes.HorasCheias:
                    return "Cheias";

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the accented forms, which GetDayOfWeekTypeValue also accepts.
        /// </summary>
        public static string GetDayOfWeekTypeDescription(DayOfWeekTypes type)
        {
            switch (type)
            {
                case DayOfWeekTypes.DiaUtil:
                    return "Dia útil";

                case DayOfWeekTypes.Sabado:
                    return "Sábado";

                case DayOfWeekTypes.Domingo:
                    return "Domingo";

                default:
                    throw new NotImplementedException();
            }
        }

        [Id(Name = "ID"), Generator(1, Class = "native"), Browsable(false)]
        public virtual long ID { get; set; }

        /// <summary>
        /// TimeStartFormated shows only the time of day, so the date part of this value has no
        /// effect there.
        /// </summary>
        [Property]
        public virtual DateTime TimeStart { get; set; }

        public virtual string TimeStartFormated
        {
            get
            {
                // HH gives 24-hour time, e.g. a TimeStart at half past two in the afternoon
                // formats as "14:30:00".
                return TimeStart.ToString("HH:mm:ss");
            }
        }

        [Property]
        public virtual DateTime TimeEnd { get; set; }

        public virtual string TimeEndFormated
        {
            get
            {
                return TimeEnd.ToString("HH:mm:ss");
            }
        }

        [Property]
        public virtual DayOfWeekTypes DayOfWeek { get; set; }

        /// <summary>
        /// The getter throws for any DayOfWeek value outside DiaUtil, Sabado and Domingo.
        /// </summary>
        public virtual string DayOfWeekDescription
        {
            get { return GetDayOfWeekTypeDescription(DayOfWeek); }
            // Goes through GetDayOfWeekTypeValue, so only its spellings are accepted.
            set { DayOfWeek = GetDayOfWeekTypeValue(value); }
        }

        [Property]
        public virtual DaylightSavingTimePeriodTypes DaylightSavingTimePeriod { get; set; }

        public virtual string DaylightSavingTimePeriodDescription
        {
            get { return GetDaylightSavingTimePeriodTypeDescription(DaylightSavingTimePeriod); }
            set { DaylightSavingTimePeriod = GetDaylightSavingTimePeriodTypeValue(value); }
        }

        [Property]
        public virtual EnergyTariffScheduleTypes EnergyTariffScheduleType { get; set; }

        public virtual string EnergyTariffScheduleTypeDescription
        {
            get { return GetEnergyTariffScheduleTypeTypeDescription(EnergyTariffScheduleType); }
            set { EnergyTariffScheduleType = GetEnergyTariffScheduleTypeValue(value); }
        }

        public EnergyTariffSchedule()
        {
        }

        /// <summary>
        /// Full constructor. The parameterless one leaves DaylightSavingTimePeriod and
        /// EnergyTariffScheduleType at 0, which their description getters cannot convert.
        /// </summary>
        public EnergyTariffSchedule(DaylightSavingTimePeriodTypes daylightSavingTime, EnergyTariffScheduleTypes energyTariffSchedule, DayOfWeekTypes day, DateTime startTime, DateTime endTime)
        {
            this.DaylightSavingTimePeriod = daylightSavingTime;
            this.EnergyTariffScheduleType = energyTariffSchedule;
            this.DayOfWeek = day;
            this.TimeStart = startTime;
            this.TimeEnd = endTime;
        }

        [Browsable(false)]
        public virtual string Text
        {
            get
            {
                // Order is day, schedule type, period, e.g. "Sábado-Ponta-Horario Verao". It reads
                // all three description getters, so it throws if any of those enums holds an
                // undefined value.
                return string.Format("{0}-{1}-{2}", this.DayOfWeekDescription, this.EnergyTariffScheduleTypeDescription, this.DaylightSavingTimePeriodDescription);
            }
        }

    }
}
