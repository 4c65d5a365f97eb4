/*
 * Pairs one entity with the key/value attributes gathered for it. The array is stored by
 * reference, as passed, without checks.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Tags
{
    public class EntityAttributes
    {
        public EntityAttributes(IEntityBase entity, KeyValuePair<string, object>[] attributes)
        {
            this.Entity = entity;
            this.Attributes = attributes;
        }

        public IEntityBase Entity { get; }
        public KeyValuePair<string, object>[] Attributes { get; }
    }
}
