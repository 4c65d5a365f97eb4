/*
 * Composer that yields label entries, typed as tooltip data, for the entity in a composition
 * context.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Client;

public interface IClientEntityLabel : IClientEntityComposer
{
    IEnumerable<TooltipData> GetClientLabels(ClientCompositionContext context);
}
