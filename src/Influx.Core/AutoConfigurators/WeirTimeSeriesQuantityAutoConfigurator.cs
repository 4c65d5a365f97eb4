/*
 * Assigns the OutfallIntrusion standard quantity to every weir's intrusion state time series and
 * saves each changed weir; it does nothing if that quantity is not defined.
 */
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AutoConfigurators;

class WeirTimeSeriesQuantityAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    public void Configure(IAutoConfigurationVersionContext context)
    {
        StandardQuantity? outfallIntrusionStandardQuantity = context.GetQuantity(StandardQuantities.OutfallIntrusion);

        if (outfallIntrusionStandardQuantity == null)
        {
            return;
        }

        foreach (Weir weir in context.Entities.OfType<Weir>())
        {

            // Weirs without this series are left untouched and are not updated.
            if (weir.IntrusionStateTimeSeries != null)
            {
                weir.IntrusionStateTimeSeries.Quantity = outfallIntrusionStandardQuantity;

                context.UpdateEntity(weir);
            }
        }
    }
}
