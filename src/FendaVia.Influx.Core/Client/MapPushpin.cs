/*
 * Map pushpin for an entity, carrying its id, name, entity summary, location, visual state,
 * status, tags and an optional filter property value. MapPushpinPropertyValue is a plain
 * name-and-value pair for that filter. The constructor starts with status None and an empty tag
 * list, takes the location only from ILocalizableEntity entities, and copies the pushpin size from
 * ExtraDisplayOptions when one is attached.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using System;
    using System.Collections.Generic;

    public class MapPushpin
    {
        public MapPushpin(InfluxEntity entity)
        {
            // A null entity is rejected before any of its members are read.
            ValidationHelper.IsNotNull(entity);
            this.VisualState = new VisualState();
            this.MapPushpinStatus = MapPushpinStatus.None;
            this.EntityId = entity.Id;
            this.Name = entity.Name;

            this.EntityInfo = new ClientEntity(entity);
            if (entity is Em2s.ILocalizableEntity localizableEntity)
            {
                this.Location = localizableEntity.Location;
            }

            var extra = entity.GetAttachedProperty<ExtraDisplayOptions>();
            if(extra is not null)
            {
                this.VisualState.Size = extra.PushpinSize;
            }            

            this.Tags = new List<string>();
        }

        public Guid EntityId { get; set; }

        public string Name { get; set; }

        public VisualState VisualState { get; set; }

        public Location Location { get; set; }

        public ClientEntity EntityInfo { get; set; }

        public MapPushpinStatus MapPushpinStatus { get; set; }

        public IEnumerable<string> Tags { get; set; }

        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns a filter value.
        /// </summary>
        public MapPushpinPropertyValue FilterPropertyValue { get; set; }
    }

    public class MapPushpinPropertyValue
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
