/*
 * Wraps the platform's entity store and answers lookups by type, by parent and by geographic area.
 * Results by type and by parent are cached, and a single lock guards both caches. Every cached
 * lookup first compares the platform store's current entities with the snapshot the caches were
 * built from, by reference and in order, and drops the caches on any difference, so entities added
 * straight to the platform store are picked up. Adding through this class writes to the platform
 * store and then clears the caches. Area lookups are never cached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// The Influx view of the execution's entity store: the platform's store with the lookups Influx needs
    /// (singletons and entities by type, children of an entity, entities inside a geographic area).
    /// <see cref="InitializesBeforeRun"/> builds the indexes once the configuration is loaded; adding entities
    /// drops them so they are built again on the next lookup.
    /// </summary>
    public class ExecutionEntityStore : IExecutionEntityStore
    {
        private readonly Em2s.Execution.IEntityStore entityStore;
        private readonly object sync = new object();
        private Dictionary<Guid, EntityBase[]> childrenByParent;
        /// <summary>
        /// Snapshot of the platform's entity collection that the caches match; null means no cache
        /// is valid.
        /// </summary>
        private IReadOnlyList<EntityBase> indexedEntities;
        /// <summary>
        /// Filled lazily, one entry per requested type; a base type or interface gets its own entry
        /// holding every instance of any subtype.
        /// </summary>
        private readonly Dictionary<Type, EntityBase[]> entitiesByType = new Dictionary<Type, EntityBase[]>();

        public ExecutionEntityStore(Em2s.Execution.IEntityStore entityStore)
        {
            this.entityStore = entityStore ?? throw new ArgumentNullException(nameof(entityStore));
        }

        public ReadOnlyCollection<EntityBase> Entities => entityStore.Entities;

        public void AddEntities(IEnumerable<EntityBase> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            // Null entries are dropped; when none remain, the store and the caches are left
            // untouched.
            var list = entities.Where(e => e != null).ToList();
            if (list.Count == 0)
            {
                return;
            }

            AddToStore(list);
            // Clearing after the write makes the next lookup rebuild from the new set of entities.
            ClearIndexes();
        }

        public void AddEntity(EntityBase entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            AddEntities(new[] { entity });
        }

        public EntityBase GetEntityIfExists(Guid entityId)
        {
            return entityStore.GetEntity(entityId);
        }

        public ILocalizableEntity[] GetEntitiesInsideArea(IGeographicArea area)
        {
            // A null area or polygon, or an exterior ring of fewer than three points, encloses
            // nothing and gives an empty array.
            if (area?.Polygon == null || area.Polygon.ExteriorRing == null || area.Polygon.ExteriorRing.Count < 3)
            {
                return Array.Empty<ILocalizableEntity>();
            }

            var detection = new PolygonDetection(area.Polygon);
            // Scans every entity on each call; the area is excluded by reference so that a
            // localizable area is not counted inside itself.
            return Entities.OfType<ILocalizableEntity>()
                .Where(e => !ReferenceEquals(e, area) && e.Location != null && detection.IsPointInPolygon(e.Location))
                .ToArray();
        }

        public EntityBase GetSingleton(Type type)
        {
            var entities = GetEntities(type);
            // Gives null for none and throws for two or more; subtypes count, so two entities of
            // different derived types both match their common base type.
            if (entities.Length > 1)
            {
                throw new InvalidOperationException("More than one entity of type " + type.FullName + " is in the store.");
            }

            return entities.FirstOrDefault();
        }

        public EntityBase[] GetEntities(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            lock (sync)
            {
                // The staleness check and the cache fill run under the same lock, so another
                // thread cannot see a half-built entry; callers share the cached array.
                DropIndexesIfStoreChanged();
                if (!entitiesByType.TryGetValue(type, out var entities))
                {
                    entities = Entities.Where(type.IsInstanceOfType).ToArray();
                    entitiesByType[type] = entities;
                }

                return entities;
            }
        }

        public EntityBase[] GetChildren(IEntityBase entityBase)
        {
            if (entityBase == null)
            {
                return Array.Empty<EntityBase>();
            }

            var index = GetChildrenIndex();
            // An entity with no children and an entity missing from the store both give an empty
            // array; the lookup uses only the Id.
            return index.TryGetValue(entityBase.Id, out var children) ? children : Array.Empty<EntityBase>();
        }

        /// <summary>
        /// Builds the lookup indexes once the configuration is loaded, before the tasks run.
        /// </summary>
        public void InitializesBeforeRun()
        {
            // Clearing first forces the children index to be built now, even when the store's
            // snapshot is unchanged.
            ClearIndexes();
            GetChildrenIndex();
        }

        public object TryGetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            // Any type this class implements is answered by the class itself before the platform
            // store is asked.
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            return entityStore.TryGetService(serviceType);
        }

        object System.IServiceProvider.GetService(Type serviceType)
        {
            return TryGetService(serviceType);
        }

        private void AddToStore(List<EntityBase> entities)
        {
            entityStore.AddEntities(entities);
        }

        private Dictionary<Guid, EntityBase[]> GetChildrenIndex()
        {
            lock (sync)
            {
                DropIndexesIfStoreChanged();
                if (childrenByParent == null)
                {
                    // Entities without a ParentId are not keys; for example, A and B with parent P
                    // and C without a parent give the index {P: [A, B]}.
                    childrenByParent = Entities
                        .Where(e => e.ParentId.HasValue)
                        .GroupBy(e => e.ParentId.Value)
                        .ToDictionary(g => g.Key, g => g.ToArray());
                }

                return childrenByParent;
            }
        }

        private void ClearIndexes()
        {
            lock (sync)
            {
                childrenByParent = null;
                entitiesByType.Clear();
                indexedEntities = null;
            }
        }

        // The platform's store may be filled or changed without this view (configuration loading): the indexes
        // are dropped whenever its entities are not the ones they were built for.
        private void DropIndexesIfStoreChanged()
        {
            var entities = entityStore.Entities;
            // Equal only when the count matches and the same instances appear in the same order,
            // so each lookup costs a full pass over the store.
            if (indexedEntities == null || !entities.SequenceEqual(indexedEntities, ReferenceEqualityComparer.Instance))
            {
                childrenByParent = null;
                entitiesByType.Clear();
                indexedEntities = entities;
            }
        }
    }
}
