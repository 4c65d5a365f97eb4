using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx;

/// <summary>
/// Read-only model of <see cref="EntityBase"/> containing its essential properties.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
public class ClientEntity
{
    /// <summary>
    /// Constructor from <see cref="IEntityBase"/>.
    /// </summary>
    public ClientEntity(IEntityBase entity) : this()
    {
        Id = entity.Id;
        Name = entity.Name;
        Description = entity.Description;
        // This is the short runtime type name, without the namespace.
        Type = entity.GetType().Name;
        FullName = entity.ToString();
        HasIdentityCard = entity.IsEquipmentOrStation();
        // Location is null for entities that are not ILocalizableEntity.
        Location = (entity as ILocalizableEntity)?.Location;
        // Attributes starts empty. Tags is left null by this constructor.
        Attributes = new Dictionary<string, object>();
    }

    /// <summary>
    /// Leaves every property at its default, so Attributes and Tags are null here.
    /// </summary>
    public ClientEntity() { }

    /// <summary>
    /// <see cref="IEntityBase.Id"/>
    /// </summary>
    [DataMember]
    public Guid Id { get; set; }

    /// <summary>
    /// <see cref="IEntityBase.Name"/>
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// <see cref="IEntityBase.Description"/>
    /// </summary>
    [DataMember]
    public string Description { get; set; }

    /// <summary>
    /// <see cref="IEntityBase.GetType"/>
    /// </summary>
    [DataMember]
    public string Type { get; set; }

    /// <summary>
    /// <see cref="IEntityBase.ToString"/>
    /// </summary>
    [DataMember]
    public string FullName { get; set; }

    /// <summary>
    /// Set only by the entity constructor. The private setter still lets the serializer fill it.
    /// </summary>
    [DataMember]
    public bool HasIdentityCard { get; private set; }

    [DataMember]
    public Location Location { get; set; }
    
    [DataMember]
    [IgnoreEntityGenerator]
    public IDictionary<string, object> Attributes { get; set; }

    /// <summary>
    /// List of tags.
    /// </summary>
    [DataMember]
    public IEnumerable<string> Tags { get; set; }
}
