namespace FendaVia.Influx.Client
{
    using System;
    using FendaVia.Em2s;

    /// <summary>
    /// An entity shown in an <see cref="EntitiesWidget"/>: what the client needs to list it and open it.
    /// </summary>
    public class EntityWidget
    {
        public EntityWidget(EntityBase entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            Id = entity.Id;
            Name = entity.Name;
            EntityType = entity.GetType().ToString();
            Location = (entity as ILocalizableEntity)?.Location;
        }

        public Guid Id { get; }

        public string Name { get; }

        /// <summary>Gets the full name of the entity's type.</summary>
        public string EntityType { get; }

        /// <summary>Gets the entity's position (null when it is not on the map).</summary>
        public Location Location { get; }
    }
}
