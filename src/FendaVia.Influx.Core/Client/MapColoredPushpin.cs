/*
 * Map pushpin for an entity, marked as a data contract, holding a visual state, location, entity
 * summary, optional formatted value and tags. The constructor rejects a null entity and takes the
 * location only from entities that implement ILocalizableEntity. It copies the pushpin size from
 * an attached ExtraDisplayOptions when one is present, and leaves Value for the caller to set.
 */
namespace FendaVia.Influx.Client
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    [DataContract(
        Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
    public class MapColoredPushpin
    {
        public MapColoredPushpin(InfluxEntity entity)
        {
            ValidationHelper.IsNotNull(entity);
            this.VisualState = new VisualState();
            this.EntityInfo = new ClientEntity(entity);

            if (entity is ILocalizableEntity localizableEntity)
            {
                this.Location = localizableEntity.Location;
            }

            var extra = entity.GetAttachedProperty<ExtraDisplayOptions>();
            if (extra is not null)
            {
                this.VisualState.Size = extra.PushpinSize;
            }

            // Tags starts as an empty list rather than null.
            this.Tags = new List<string>();
        }

        [DataMember]
        public VisualState VisualState { get; set; }

        [DataMember]
        public Location Location { get; set; }

        [DataMember]
        public ClientEntity EntityInfo { get; set; }

        [DataMember]
        public ClientFormattedDoubleValue Value { get; set; }

        [DataMember]
        public IEnumerable<string> Tags { get; set; }
    }
}
