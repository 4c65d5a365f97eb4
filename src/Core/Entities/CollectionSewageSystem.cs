using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a sewage system on which series of computations will be performed.
    /// </summary>
    [DataContract(Name = "CollectionSewageSystem", Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "CollectionSewageSystem")]
    public class CollectionSewageSystem : CollectionSystemBase
    {
    }
    
}
