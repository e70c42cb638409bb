/*
 * Declares an energy total in kWh, an energy total in euros, a price time series and a tariff
 * name; the first three are hidden from property grids.
 */
using CalviNor.Shared.Domain;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    public interface IEnergy
    {
        [Browsable(false)]
        double AccumlateEnergyKWh { get; set; }
        [Browsable(false)]
        double  AccumulateEnergyEuros { get; set; }
        [Browsable(false)]
        TimeSeries EnergyPricesSeries { get; set; }
        string EnergyTariffName { get; set; }
    }
}
