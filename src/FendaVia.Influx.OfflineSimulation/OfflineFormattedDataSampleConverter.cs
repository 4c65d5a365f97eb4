/*
 * Converts a data sample into a formatted sample in its quantity's own unit, except that
 * percentage quantities are formatted in the unit with mnemonic "Percent". A quantity counts as a
 * percentage when it compares equal to the standard Percent quantity from the quantity service.
 */
using System;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.OfflineSimulation
{
    public class OfflineFormattedDataSampleConverter : IOfflineFormattedDataSampleConverter
    {
        private readonly IQuantityService quantityService;
        private readonly IUnitsManager unitsManager;

        public OfflineFormattedDataSampleConverter(IQuantityService quantityService, IUnitsManager unitsManager)
        {
            this.quantityService = quantityService;
            this.unitsManager = unitsManager;
        }

        public FormattedDataSample<double> GetFormattedDataSample(Quantity quantity, DataSample<double> dataSample)
        {
            var targetUnit = quantity?.Unit;
            if (IsPercentage(quantity))
            {
                // If the percentage quantity has no unit with that mnemonic, the method throws
                // InvalidOperationException instead of converting to a null unit.
                targetUnit = unitsManager.GetQuantityUnits(quantity).FirstOrDefault(u => u.Mnemonic == "Percent");

                if (targetUnit == null)
                {
                    throw new InvalidOperationException("Unit with mnemonic 'Percent' not found for percentage quantity.");
                }
            }
            return quantity.ConvertAndFormatToAnotherUnit(dataSample, targetUnit);
        }

        private bool IsPercentage(Quantity quantity)
        {
            var percentQuantity = quantityService.GetQuantity(StandardQuantities.Percent);
            return quantity == percentQuantity;
        }
    }
}
