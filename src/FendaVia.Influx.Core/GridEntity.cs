/*
 * Gives derived entities a link to a SpatialGrid. The grid is held in a private reference that is
 * serialized and persisted under the name Grid, and the public Grid property reads and writes that
 * reference's Instance.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx;

[DataContract(Name = "GridEntity", Namespace = Constants.SchemaNamespace)]
public abstract class GridEntity : InfluxEntity
{
    protected GridEntity()
    {
        GridReference = new EntityReference<SpatialGrid>(true);
    }

    [DataMember(Name = nameof(Grid))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Grid))]
    private EntityReference<SpatialGrid> GridReference { get; set; }

    public SpatialGrid Grid
    {
        get => GridReference.Instance;
        set => GridReference.Instance = value;
    }
}
