/*
 * Pairs one entity with the tag strings gathered for it, keeping the array as passed.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Tags
{
    public class EntityTags
    {
        public EntityTags(IEntityBase entity, string[] tags)
        {
            this.Entity = entity;
            this.Tags = tags;
        }

        public IEntityBase Entity { get; }
        public string[] Tags { get; }
    }
}
