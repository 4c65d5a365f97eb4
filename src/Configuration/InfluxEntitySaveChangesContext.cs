/*
 * Gives save-changes logic a per-instance read cache over the configuration repository: singletons
 * are cached by type, entities by Id, and standard quantities by their enum value once parsed.
 * GetEntities loads a type together with every type the model metadata lists as derived from it,
 * and GetStandardQuantity builds its map from GetEntities on first use. GetChildren is not cached
 * and queries the repository on each call. Cached data is kept as first loaded for the life of the
 * instance.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx
{
    public class InfluxEntitySaveChangesContext: IInfluxEntitySaveChangesContext
    {
        /// <summary>
        /// Null until the first GetStandardQuantity call builds it; null means not yet loaded,
        /// while an empty map means nothing parsed.
        /// </summary>
        private Dictionary<StandardQuantities, StandardQuantity>? standardQuantitiesCache;
        private Dictionary<Type, EntityBase> singletonCache = new Dictionary<Type, EntityBase>();
        /// <summary>
        /// Shared by all types loaded through GetEntities; TryAdd keeps the instance loaded first
        /// when a later base or derived query returns the same Id again.
        /// </summary>
        private Dictionary<Guid, EntityBase> entitiesCache = new Dictionary<Guid, EntityBase>();
        /// <summary>
        /// Marks a type whose full set, derived types included, has been fetched; loading a base
        /// type does not mark its derived types, so they are queried again on their own call.
        /// </summary>
        private readonly HashSet<Type> loadedEntityTypes = new HashSet<Type>();
        private readonly IEntitySavingContext context;

        public InfluxEntitySaveChangesContext(IEntitySavingContext context)
        {
            this.context = context;
            this.ModelMetadata = context.GetService<IModelMetadata>();
            this.Repository = context.Repository;
        }

        public IConfigurationRepository Repository
        {
            get;
        }

        public IModelMetadata ModelMetadata
        {
            get;
        }

        public FendaVia.Em2s.IServiceProvider ServiceProvider => this.context;

        public T GetSingletonEntity<T>() where T : EntityBase
        {
            if(singletonCache.TryGetValue(typeof(T), out var singleton))
            {
                return (T)singleton;
            }
            else
            {
                singleton = this.Repository.GetSingletonEntity<T>();
                singletonCache.Add(typeof(T), singleton);
                return (T)singleton;
            }
        }

        public TEntity[] GetEntities<TEntity>() where TEntity : EntityBase
        {
            if (!loadedEntityTypes.Contains(typeof(TEntity)))
            {
                ObjectCriteria query = new ObjectCriteria();
                this.AppendTypeToQuery(query, typeof(TEntity));
                var entities = this.Repository.Get(query).OfType<TEntity>();
                entities.ForEach(entity => entitiesCache.TryAdd(entity.Id, entity));
                loadedEntityTypes.Add(typeof(TEntity));
            }
            // Filters the shared cache rather than the fresh query result, so entities loaded
            // earlier by a base or derived type query are returned too when they are TEntity.
            return entitiesCache.Values.OfType<TEntity>().ToArray();
        }

        public TEntity[] GetChildren<TEntity>(Guid parentId) where TEntity : EntityBase
        {
            ObjectCriteria query = new ObjectCriteria();
            this.AppendTypeToQuery(query, typeof(TEntity));
            query.Properties.Add(new ObjectPropertyCriteria("Parent", parentId));

            return this.Repository.Get(query).OfType<TEntity>().ToArray();
        }

        public StandardQuantity? GetStandardQuantity(StandardQuantities standardQuantity)
        {
            if(this.standardQuantitiesCache is null)
            {
                var standardQuantities = this.GetEntities<StandardQuantity>();
                standardQuantitiesCache = new Dictionary<StandardQuantities, StandardQuantity>();
                foreach(var q in standardQuantities)
                {
                    // Entities whose Type string does not parse as a StandardQuantities value are
                    // skipped, so lookups for them return null; two entities with the same parsed
                    // Type would make Add throw.
                    if(Enum.TryParse(typeof(StandardQuantities), q.Type, out var type))
                    {
                        standardQuantitiesCache.Add((StandardQuantities)type,q);
                    }
                }
            }

            if (this.standardQuantitiesCache.TryGetValue(standardQuantity, out var value))
                return value;

            return null;
        }

        /// <summary>
        /// Adds the type and the CLR types of all derived types from the model metadata, so
        /// repository results include subclass entities.
        /// </summary>
        private void AppendTypeToQuery(ObjectCriteria query, Type type)
        {
            TypeMetadataBase typeMetadata = this.ModelMetadata.GetTypeMetadata(type);
            query.Types.Add(type);
            query.Types.AddRange(
                typeMetadata.GetAllDerivedTypes().Select(t => t.ClrType)
                );
        }
        
    }
}
