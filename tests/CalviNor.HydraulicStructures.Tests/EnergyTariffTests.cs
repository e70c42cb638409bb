/*
 * Checks that energy tariffs, their prices and their schedules turn enum values into Portuguese
 * labels and back, both through static helpers and through settable description properties. Adding
 * a price to a tariff links the price back to that tariff. Unknown labels, and a schedule with
 * nothing set, throw NotImplementedException.
 */
using System;
using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;
using CalviNor.LogicalTests.Domain;
using Xunit;

namespace CalviNor.HydraulicStructures.Tests
{
    public class EnergyTariffTests
    {
        [Fact]
        public void TariffLabelsAndSchedulesConvertBothWays()
        {
            var tariff = new EnergyTariff("Bombagem", EnergyTariff.EnergyTariffTypes.AT);
            // Setting the description after construction replaces the type given to the
            // constructor, so the AT tariff reads back as MT.
            tariff.EnergyTariffTypeDescription = "Média Tensão";
            Assert.Equal(EnergyTariff.EnergyTariffTypes.MT, tariff.EnergyTariffType);
            // Round trip: the label of AT, passed to GetEnergyTariffTypeValue, gives AT again.
            Assert.Equal(EnergyTariff.EnergyTariffTypes.AT, EnergyTariff.GetEnergyTariffTypeValue(EnergyTariff.GetEnergyTariffTypeDescription(EnergyTariff.EnergyTariffTypes.AT)));

            // The price is filled only through its description properties; the asserts show that
            // "Verão" maps to HorarioVerao and that the schedule label reads back unchanged.
            var price = new EnergyTariffPrice { DayLightSavingPeriodTypeDescription = "Verão", EnergyTariffScheduleTypeDescription = "Super Vazio", ActivePower = 0.08 };
            tariff.AddEnergyTariffPrice(price);
            Assert.Same(tariff, price.EnergyTariff);
            Assert.Equal(EnergyTariffSchedule.DaylightSavingTimePeriodTypes.HorarioVerao, price.DayLightSavingPeriodType);
            Assert.Equal("Super Vazio", price.EnergyTariffScheduleTypeDescription);

            var schedule = new EnergyTariffSchedule(EnergyTariffSchedule.DaylightSavingTimePeriodTypes.HorarioInverno,
                EnergyTariffSchedule.EnergyTariffScheduleTypes.HorasPonta, DayOfWeekTypes.Domingo,
                new DateTime(2020, 1, 1, 18, 30, 0), new DateTime(2020, 1, 1, 21, 0, 0));
            // Text joins the day label, the schedule type label and the season label with hyphens,
            // in that order; TimeEndFormated keeps only the time of day, so 21:00 gives
            // "21:00:00".
            Assert.Equal("Domingo-Ponta-Horario Inverno", schedule.Text);
            Assert.Equal("21:00:00", schedule.TimeEndFormated);

            // The unaccented "Util" is accepted as input, while Text shows the accented "Dia
            // útil".
            schedule.DayOfWeekDescription = "Util";
            Assert.Equal(DayOfWeekTypes.DiaUtil, schedule.DayOfWeek);
            Assert.Equal("Dia útil-Ponta-Horario Inverno", schedule.Text);
            Assert.Equal(DayOfWeekTypes.Sabado, EnergyTariffSchedule.GetDayOfWeekTypeValue("Sabado"));
            Assert.Equal("Sábado", EnergyTariffSchedule.GetDayOfWeekTypeDescription(DayOfWeekTypes.Sabado));
            // The accented description the getter shows is taken back.
            schedule.DayOfWeekDescription = "Sábado";
            Assert.Equal(DayOfWeekTypes.Sabado, schedule.DayOfWeek);
            schedule.DayOfWeekDescription = "Dia útil";
            Assert.Equal(DayOfWeekTypes.DiaUtil, schedule.DayOfWeek);
        }

        [Fact]
        public void UnknownLabelsAndUnsetValuesThrow()
        {
            // An English day name, a lowercase schedule label and "BT" each throw instead of
            // falling back to a default.
            Assert.Throws<NotImplementedException>(() => EnergyTariffSchedule.GetDayOfWeekTypeValue("Saturday"));
            Assert.Throws<NotImplementedException>(() => EnergyTariffSchedule.GetEnergyTariffScheduleTypeValue("ponta"));
            Assert.Throws<NotImplementedException>(() => EnergyTariff.GetEnergyTariffTypeValue("BT"));
            Assert.Throws<NotImplementedException>(() => new EnergyTariffSchedule().Text);
        }
    }
}
