using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Tags
{
    /// <summary>
    /// Tags a user gives to an entity (time series, equipment group, station) in the configuration, so that the
    /// entity can be found and grouped by them.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Tags")]
    public class EntityTagsAttachedProperty : AttachedProperty<EntityBase>
    {
        public EntityTagsAttachedProperty()
        {
            Tags = new Collection<string>();
        }

        /// <summary>
        /// Gets or sets the tags of the entity.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Tags")]
        public Collection<string> Tags { get; set; }
    }
}
