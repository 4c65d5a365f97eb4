/*
 * A data-contract subclass of Gate that declares no members of its own.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RectangularGate))]
    [DataContract(Namespace = NamespaceConstant.Value)]
    public class RectangularGate : Gate
    {

    }
}
