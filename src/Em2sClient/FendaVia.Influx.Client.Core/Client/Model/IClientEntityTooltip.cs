/*
 * Composer that yields the tooltip entries for the entity in a composition context.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client;

public interface IClientEntityTooltip : IClientEntityComposer
{
    IEnumerable<TooltipData> GetClientTooltip(ClientCompositionContext context);
}
