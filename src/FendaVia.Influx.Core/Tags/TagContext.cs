/*
 * Collects string tags that a registration callback attaches to a set of entities and returns them
 * grouped per entity, in Entities order. The callback uses Entities, TimeContext and
 * ServiceProvider to decide which tags to add through AddTag.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Tags
{
    public class TagContext
    {
        private readonly Dictionary<IEntityBase, List<string>> tags;

        public TagContext(IEntityBase[] entities, TimeContext timeContext, IServiceProvider serviceProvider)
        {
            this.Entities = entities;
            this.TimeContext = timeContext;
            this.ServiceProvider = serviceProvider;
            this.tags = new Dictionary<IEntityBase, List<string>>();
        }

        public IEntityBase[] Entities { get; set; }
        public TimeContext TimeContext { get; set; }
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Null or empty tags are ignored silently. Other tags are not checked for duplicates.
        /// </summary>
        public void AddTag(IEntityBase entity, string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            if (!this.tags.ContainsKey(entity))
            {
                this.tags.Add(entity, new List<string>());
            }

            this.tags[entity].Add(tag);
        }

        /// <summary>
        /// Only entities in the current Entities array are reported. Because Entities is settable,
        /// replacing it after tags were added changes which tags come back.
        /// </summary>
        public EntityTags[] GetTags()
        {
            var result = new List<EntityTags>();

            foreach (var entity in this.Entities)
            {
                if (this.tags.TryGetValue(entity, out List<string>? tags))
                {
                    result.Add(new EntityTags(entity, tags.ToArray()));
                }
            }

            return result.ToArray();
        }
    }
}
