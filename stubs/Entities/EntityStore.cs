// Stand-in for the Em2s platform's execution entity store: keeps the loaded configuration's entities
// in memory, finds them by identifier and type, resolves their references, and serves the
// application's services.
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Execution
{
    /// <summary>The simulation (online execution or offline run) an entity store belongs to.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Simulation
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int VersionId { get; set; }

        [DataMember]
        public bool IsOnline { get; set; } = true;
    }

    public partial interface IEntityStore : IReadOnlyCollection<EntityBase>, IEntityResolver, FendaVia.Em2s.IServiceProvider
    {
        /// <summary>True once a configuration has been loaded.</summary>
        bool IsLoaded { get; }

        Simulation Simulation { get; }

        /// <summary>Keeps the execution state of the store's entities.</summary>
        IExecutionRepository ExecutionRepository { get; }

        ReadOnlyCollection<EntityBase> Entities { get; }

        EntityBase GetEntity(Guid id);

        TEntity GetEntity<TEntity>(Guid id) where TEntity : class;

        TEntity Get<TEntity>(Guid id) where TEntity : class;

        IReadOnlyList<TEntity> GetEntities<TEntity>();

        /// <summary>The entities of a type (a class or an interface).</summary>
        IReadOnlyList<EntityBase> GetEntities(Type type);

        IReadOnlyList<TEntity> GetAll<TEntity>();

        IReadOnlyList<EntityBase> GetAll(Type type);

        TEntity GetSingleton<TEntity>() where TEntity : class;

        IReadOnlyList<EntityBase> GetChildren(IEntityBase parent);

        /// <summary>Adds entities (execution objects built at start) to the store.</summary>
        void AddEntities(IEnumerable<EntityBase> newEntities);
    }

    /// <summary>In-memory entity store.</summary>
    public partial class EntityStore : IEntityStore
    {
        private readonly object sync = new object();
        private readonly List<EntityBase> entities = new List<EntityBase>();
        private readonly Dictionary<Guid, EntityBase> entitiesById = new Dictionary<Guid, EntityBase>();
        private readonly bool attachEntities;

        public EntityStore(System.IServiceProvider services = null)
            : this(services, true)
        {
        }

        /// <param name="attachEntities">False for a view over entities that live elsewhere (e.g. a configuration
        /// version being validated): the entities keep their own service provider.</param>
        public EntityStore(System.IServiceProvider services, bool attachEntities)
        {
            this.attachEntities = attachEntities;
            Services = services;
            Simulation = new Simulation { Id = 0, Name = "Online", IsOnline = true };
        }

        /// <summary>The application's services (set by the host once its provider is built).</summary>
        public System.IServiceProvider Services { get; set; }

        public bool IsLoaded { get; private set; }

        public Simulation Simulation { get; set; }

        public IExecutionRepository ExecutionRepository { get; } = new ExecutionRepository();

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                lock (sync)
                {
                    return entities.ToList().AsReadOnly();
                }
            }
        }

        public int Count
        {
            get
            {
                lock (sync)
                {
                    return entities.Count;
                }
            }
        }

        /// <summary>Replaces the store's content by the given entities (and the entities they embed), resolves their references
        /// and marks the store loaded.</summary>
        public void Load(IEnumerable<EntityBase> configuration)
        {
            ValidationHelper.IsNotNull(configuration);
            lock (sync)
            {
                entities.Clear();
                entitiesById.Clear();
            }
            AddEntities(configuration);
            IsLoaded = true;
        }

        /// <summary>Adds entities (and the entities they embed) and resolves the references of every entity.</summary>
        public void AddEntities(IEnumerable<EntityBase> newEntities)
        {
            ValidationHelper.IsNotNull(newEntities);
            var added = new List<EntityBase>();
            lock (sync)
            {
                foreach (EntityBase entity in newEntities.Where(e => e != null))
                {
                    AddWithEmbedded(entity, added);
                }
            }
            ResolveReferences(Entities);
            FendaVia.Em2s.IServiceProvider provider = this;
            foreach (EntityBase entity in attachEntities ? added : new List<EntityBase>())
            {
                entity.SetServiceProvider(provider);
            }
        }

        public void AddEntity(EntityBase entity) => AddEntities(new[] { entity });

        public bool RemoveEntity(EntityBase entity)
        {
            lock (sync)
            {
                entitiesById.Remove(entity.Id);
                return entities.Remove(entity);
            }
        }

        public EntityBase FindEntity(Guid id)
        {
            lock (sync)
            {
                return entitiesById.TryGetValue(id, out EntityBase entity) ? entity : null;
            }
        }

        public EntityBase GetEntity(Guid id) => FindEntity(id);

        public TEntity GetEntity<TEntity>(Guid id) where TEntity : class => FindEntity(id) as TEntity;

        public TEntity Get<TEntity>(Guid id) where TEntity : class => FindEntity(id) as TEntity;

        public IReadOnlyList<TEntity> GetEntities<TEntity>() => Entities.OfType<TEntity>().ToList();

        public IReadOnlyList<TEntity> GetAll<TEntity>() => GetEntities<TEntity>();

        public IReadOnlyList<EntityBase> GetEntities(Type type) => GetAll(type);

        public IReadOnlyList<EntityBase> GetAll(Type type) => Entities.Where(type.IsInstanceOfType).ToList();

        public TEntity GetSingleton<TEntity>() where TEntity : class => Entities.OfType<TEntity>().FirstOrDefault();

        public IReadOnlyList<EntityBase> GetChildren(IEntityBase parent) => Entities.Where(e => e.ParentId.HasValue && e.ParentId == parent?.Id).ToList();

        public object TryGetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return Services?.GetService(serviceType);
        }

        public IEnumerator<EntityBase> GetEnumerator() => Entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void AddWithEmbedded(EntityBase entity, List<EntityBase> added)
        {
            if (entitiesById.TryGetValue(entity.Id, out EntityBase existing))
            {
                if (ReferenceEquals(existing, entity))
                {
                    return;
                }
                entities.Remove(existing);
            }
            entitiesById[entity.Id] = entity;
            entities.Add(entity);
            added.Add(entity);
            foreach (IEntityReference reference in entity.GetEntityReferences().Where(r => r.IsEmbedded && r.Instance != null))
            {
                reference.Instance.EmbeddingOwner ??= entity;
                AddWithEmbedded(reference.Instance, added);
            }
        }

        /// <summary>Resolves the references (and reference collections) of the given entities through this store.</summary>
        internal void ResolveReferences(IEnumerable<EntityBase> toResolve)
        {
            EntityReferenceResolver.Resolve(toResolve, this);
        }
    }

    /// <summary>Resolves every reference an entity (and its attached properties) holds.</summary>
    public static class EntityReferenceResolver
    {
        public static void Resolve(IEnumerable<EntityBase> entities, IEntityResolver resolver)
        {
            foreach (EntityBase entity in entities)
            {
                ResolveObject(entity, resolver, 0);
                foreach (AttachedProperty property in entity.AttachedProperties.Where(p => p != null))
                {
                    ResolveObject(property, resolver, 0);
                }
            }
        }

        private static void ResolveObject(object instance, IEntityResolver resolver, int depth)
        {
            if (instance == null || depth > 8)
            {
                return;
            }
            foreach (object member in EntityReflection.GetDataMemberValues(instance))
            {
                switch (member)
                {
                    case IEntityReference reference:
                        reference.Resolve(resolver);
                        break;
                    case IEntityCollection collection:
                        collection.Resolve(resolver);
                        break;
                    case EntityBase:
                        break;
                    case string:
                        break;
                    case IEnumerable items:
                        foreach (object item in items)
                        {
                            if (item is IEntityReference itemReference)
                            {
                                itemReference.Resolve(resolver);
                            }
                            else if (item != null && item is not EntityBase && !item.GetType().IsPrimitive && item.GetType().IsDefined(typeof(DataContractAttribute), true))
                            {
                                ResolveObject(item, resolver, depth + 1);
                            }
                        }
                        break;
                    default:
                        if (member != null && !member.GetType().IsPrimitive && member.GetType().IsDefined(typeof(DataContractAttribute), true))
                        {
                            ResolveObject(member, resolver, depth + 1);
                        }
                        break;
                }
            }
        }
    }
}
