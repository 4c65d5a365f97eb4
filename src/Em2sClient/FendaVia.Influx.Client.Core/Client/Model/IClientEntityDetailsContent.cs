/*
 * Composer that fills an EntityDetails object for the entity in a composition context.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client;

public interface IClientEntityDetailsContent : IClientEntityComposer
{
    void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details);
}
