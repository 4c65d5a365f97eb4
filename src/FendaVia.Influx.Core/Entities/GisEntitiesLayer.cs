using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A map layer of entities saved by the users in the GIS configuration (the "Entity layers" container of the
    /// configuration tree); listed, with the other layers, under the geographic node of the hierarchies.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    public class GisEntitiesLayer : MapLayer
    {
    }
}
