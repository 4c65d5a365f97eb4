/*
 * Keeps per-type callbacks for tags and for attributes and runs them over a batch of entities on
 * demand. For each callback, in registration order, it picks the entities that are instances of
 * the registered type and builds a fresh TagContext or AttributeContext for just those. It then
 * invokes the callback and merges what the context returns into one list per entity. Entities that
 * no callback matched, or that got nothing, are absent from the result.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Tags
{
    public class EntityExtraInformationsService : IEntityExtraInformationsService
    {
        /// <summary>
        /// These are lists rather than a dictionary keyed by type, so several callbacks can be
        /// registered for one type; all of them run, in the order they were added.
        /// </summary>
        private readonly List<(Type, Action<TagContext>)> tagActions;
        private readonly List<(Type, Action<AttributeContext>)> attributeActions;
        private readonly IServiceProvider serviceProvider;

        public EntityExtraInformationsService(IServiceProvider serviceProvider)
        {
            this.tagActions = new List<(Type, Action<TagContext>)>();
            this.attributeActions = new List<(Type, Action<AttributeContext>)>();
            this.serviceProvider = serviceProvider;
        }

        public void RegisterTag<T>(Action<TagContext> registrationMethod)
        {
            tagActions.Add((typeof(T), registrationMethod));
        }

        public void RegisterAttribute<T>(Action<AttributeContext> registrationMethod)
        {
            attributeActions.Add((typeof(T), registrationMethod));
        }

        public IEnumerable<EntityTags> GetTags(IEntityBase[] entities, TimeContext timeContext)
        {
            // Every callback runs before the method returns, so they all run inside this cache
            // scope. The lazy Select that is returned only wraps the dictionary that was already
            // filled.
            using (InfluxAsyncCacheOptions.EnableCache())
            {
                var groups = new Dictionary<IEntityBase, List<string>>();
                foreach (var (type, action) in this.tagActions)
                {
                    // IsInstanceOfType also matches subclasses and implemented interfaces, so one
                    // entity can reach several callbacks. The Where is deferred and is enumerated
                    // twice, by Any and by ToArray.
                    var entitiesToConsider = entities.Where(entity => type.IsInstanceOfType(entity));
                    // A callback is skipped when no entity matches, so a context never holds an
                    // empty Entities array.
                    if (entitiesToConsider.Any())
                    {
                        var tagcontext = new TagContext(entitiesToConsider.ToArray(), timeContext, this.serviceProvider);
                        action(tagcontext);
                        foreach (var tag in tagcontext.GetTags())
                        {
                            if (!groups.ContainsKey(tag.Entity))
                            {
                                groups.Add(tag.Entity, new List<string>());
                            }
                            // Tags from different callbacks are appended without de-duplication;
                            // two callbacks that each add "pump" give ["pump", "pump"].
                            groups[tag.Entity].AddRange(tag.Tags);
                        }
                    }
                }

                // The result is lazy, so each enumeration builds new EntityTags objects from the
                // same lists.
                return groups.Select(group => new EntityTags(group.Key, group.Value.ToArray()));
            }
        }

        /// <summary>
        /// Follows the same flow as GetTags, but without the cache scope.
        /// </summary>
        public IEnumerable<EntityAttributes> GetAttributes(IEntityBase[] entities, TimeContext timeContext)
        {
            var groups = new Dictionary<IEntityBase, List<KeyValuePair<string, object>>>();
            foreach (var (type, action) in this.attributeActions)
            {
                var entitiesToConsider = entities.Where(entity => type.IsInstanceOfType(entity));
                if (entitiesToConsider.Any())
                {
                    var attributecontext = new AttributeContext(entitiesToConsider.ToArray(), timeContext, serviceProvider);
                    action(attributecontext);
                    foreach (var entityatt in attributecontext.GetAttributes())
                    {
                        if (!groups.ContainsKey(entityatt.Entity))
                        {
                            groups.Add(entityatt.Entity, new List<KeyValuePair<string, object>>());
                        }
                        // Duplicate keys from different callbacks are kept side by side, and a
                        // later value does not replace an earlier one.
                        groups[entityatt.Entity].AddRange(entityatt.Attributes);
                    }
                }
            }

            return groups.Select(group => new EntityAttributes(group.Key, group.Value.ToArray()));
        }
    }
}
