/*
 * Collects key/value attributes that a registration callback attaches to a fixed set of entities,
 * then returns them grouped per entity. The callback receives the context, reads Entities,
 * TimeContext and ServiceProvider, and calls AddAttribute. The caller then reads the grouped
 * result with GetAttributes.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Tags
{
    public class AttributeContext
    {
        private readonly Dictionary<IEntityBase, List<KeyValuePair<string, object>>> attributes;

        public AttributeContext(IEntityBase[] entities, TimeContext timeContext, IServiceProvider serviceProvider)
        {
            this.Entities = entities;
            this.TimeContext = timeContext;
            this.ServiceProvider = serviceProvider;
            this.attributes = new Dictionary<IEntityBase, List<KeyValuePair<string, object>>>();
        }

        public IEntityBase[] Entities { get; }
        public TimeContext TimeContext { get; set; }
        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// The entity's list is created on first use. Keys are not checked for duplicates, so
        /// adding "level" twice keeps both pairs in insertion order.
        /// </summary>
        public void AddAttribute(IEntityBase entity, string key, object value)
        {
            if (!this.attributes.ContainsKey(entity))
            {
                this.attributes.Add(entity, new List<KeyValuePair<string, object>>());
            }

            this.attributes[entity].Add(KeyValuePair.Create(key, value));
        }

        /// <summary>
        /// Walks Entities in array order, so attributes added for an entity outside that array are
        /// dropped, and entities that received nothing are skipped; the result can be empty.
        /// </summary>
        public EntityAttributes[] GetAttributes()
        {
            var result = new List<EntityAttributes>();

            foreach (var entity in this.Entities)
            {
                if (this.attributes.TryGetValue(entity, out List<KeyValuePair<string, object>>? iattributes))
                {
                    result.Add(new EntityAttributes(entity, iattributes.ToArray()));
                }
            }

            return result.ToArray();
        }
    }
}
