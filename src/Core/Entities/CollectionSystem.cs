using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a hydric collection system on which computations will be performed
    /// </summary>
    [DataContract(Name = "CollectionSystem", Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "CollectionSystem")]
    public class CollectionSystem : CollectionSystemBase
    {
    }
}
