// Stand-in for the Em2s platform's configuration repository: keeps the entities of the configuration
// version in memory, finds them by identifier, type and property criteria, and saves changes by
// running the entities' own saving and validation hooks.
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Validation;

namespace FendaVia.Em2s.Configuration
{
    public enum ObjectPropertyOperatorCriteria
    {
        Equal,
        EqualTo,
        NotEqual,
    }

    /// <summary>Selects objects whose data member (property, field, or data member name) has a value.</summary>
    public partial class ObjectPropertyCriteria
    {
        public ObjectPropertyCriteria(string propertyName, object value)
            : this(propertyName, ObjectPropertyOperatorCriteria.Equal, value)
        {
        }

        public ObjectPropertyCriteria(string propertyName, ObjectPropertyOperatorCriteria @operator, object value)
        {
            PropertyName = propertyName;
            Operator = @operator;
            Value = value;
        }

        public string PropertyName { get; }

        public ObjectPropertyOperatorCriteria Operator { get; }

        public object Value { get; }

        public bool IsMatch(object instance)
        {
            bool found = TryGetMemberValue(instance, PropertyName, out object memberValue);
            bool equal = found && ValuesAreEqual(memberValue, Value);
            return Operator == ObjectPropertyOperatorCriteria.NotEqual ? !equal : equal;
        }

        private static bool ValuesAreEqual(object memberValue, object value)
        {
            object left = Normalize(memberValue);
            object right = Normalize(value);
            return Equals(left, right);
        }

        private static object Normalize(object value)
        {
            return value switch
            {
                IEntityReference reference => reference.Id,
                IEntityBase entity => entity.Id,
                _ => value,
            };
        }

        internal static bool TryGetMemberValue(object instance, string name, out object value)
        {
            value = null;
            if (instance == null || string.IsNullOrEmpty(name))
            {
                return false;
            }
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                foreach (MemberInfo member in type.GetMembers(Flags | BindingFlags.DeclaredOnly))
                {
                    if (member is not PropertyInfo && member is not FieldInfo)
                    {
                        continue;
                    }
                    var dataMember = member.GetCustomAttribute<DataMemberAttribute>();
                    bool nameMatches = member.Name == name
                        || (dataMember?.Name != null && dataMember.Name == name)
                        || member.Name == name + "Reference"
                        || member.Name.Equals(name + "Reference", StringComparison.OrdinalIgnoreCase);
                    if (!nameMatches)
                    {
                        continue;
                    }
                    if (member is PropertyInfo property)
                    {
                        if (property.GetIndexParameters().Length > 0)
                        {
                            continue;
                        }
                        value = property.GetValue(instance);
                    }
                    else
                    {
                        value = ((FieldInfo)member).GetValue(instance);
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Selects objects of the repository by identifiers, types and property values (all given parts must match).</summary>
    public partial class ObjectCriteria
    {
        public List<Guid> ObjectIds { get; } = new List<Guid>();

        public List<Type> Types { get; } = new List<Type>();

        public List<ObjectPropertyCriteria> Properties { get; } = new List<ObjectPropertyCriteria>();

        /// <summary>Selects the objects that reference (or embed) the entity with that identifier.</summary>
        public Guid? ReferenceId { get; set; }

        public bool IsMatch(EntityBase entity)
        {
            if (ObjectIds.Count > 0 && !ObjectIds.Contains(entity.Id))
            {
                return false;
            }
            if (Types.Count > 0 && !Types.Any(t => t.IsInstanceOfType(entity)))
            {
                return false;
            }
            if (ReferenceId.HasValue && !entity.GetEntityReferences().Any(r => r.Id == ReferenceId))
            {
                return false;
            }
            return Properties.All(p => p.IsMatch(entity));
        }
    }

    /// <summary>Saves changes: gives the entities being saved access to the repository and the services.</summary>
    public partial interface IEntitySavingContext : IServiceProvider
    {
        IConfigurationRepository Repository { get; }
    }

    /// <summary>The entities of a configuration version.</summary>
    public partial interface IConfigurationRepository : IEntityResolver
    {
        bool IsLoaded { get; }

        EntityBase Get(Guid id);

        T Get<T>(Guid id) where T : class;

        EntityBase[] Get(ObjectCriteria criteria);

        EntityBase[] GetAll();

        void Add(EntityBase entity);

        void Update(EntityBase entity);

        void Update(IEnumerable<EntityBase> entities);

        void Delete(EntityBase entity);

        void Delete(IEnumerable<EntityBase> entities);

        T[] GetAttachedEntitiesMappings<T>(EntityBase owner) where T : AttachedEntityMapping;
    }


    /// <summary>In-memory configuration repository.</summary>
    public partial class ConfigurationRepository : IConfigurationRepository, IConfigurationRepositoriesFactory
    {
        private readonly object sync = new object();
        private readonly List<EntityBase> entities = new List<EntityBase>();
        private readonly Dictionary<Guid, EntityBase> entitiesById = new Dictionary<Guid, EntityBase>();
        private readonly HashSet<Guid> changed = new HashSet<Guid>();
        private readonly List<EntityBase> deletedSinceSave = new List<EntityBase>();

        public ConfigurationRepository(IServiceProvider serviceProvider = null)
        {
            ServiceProvider = serviceProvider;
        }

        /// <summary>The configuration application's services (set by the host once its provider is built).</summary>
        public IServiceProvider ServiceProvider { get; set; }

        public bool IsLoaded { get; private set; }

        /// <summary>Called after each save with the entities deleted since the previous one (set by the start-up, so that
        /// the running version follows its saved configuration).</summary>
        public Action<IReadOnlyList<EntityBase>> Saved { get; set; }

        /// <summary>Replaces the content by the given entities (and those they embed) and resolves their references.</summary>
        public void Load(IEnumerable<EntityBase> configuration)
        {
            ValidationHelper.IsNotNull(configuration);
            lock (sync)
            {
                entities.Clear();
                entitiesById.Clear();
                changed.Clear();
                deletedSinceSave.Clear();
                foreach (EntityBase entity in configuration.Where(e => e != null))
                {
                    AddWithEmbedded(entity);
                }
            }
            EntityReferenceResolver.Resolve(GetAll(), this);
            foreach (EntityBase entity in GetAll())
            {
                entity.SetServiceProvider(ServiceProvider);
            }
            IsLoaded = true;
        }

        public EntityBase FindEntity(Guid id)
        {
            lock (sync)
            {
                return entitiesById.TryGetValue(id, out EntityBase entity) ? entity : null;
            }
        }

        public EntityBase Get(Guid id) => FindEntity(id);

        public T Get<T>(Guid id) where T : class => FindEntity(id) as T;

        public EntityBase[] Get(ObjectCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria);
            return GetAll().Where(criteria.IsMatch).ToArray();
        }

        public EntityBase[] GetAll()
        {
            lock (sync)
            {
                return entities.ToArray();
            }
        }

        public void Add(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity);
            lock (sync)
            {
                AddWithEmbedded(entity);
            }
            EntityReferenceResolver.Resolve(new[] { entity }, this);
            entity.SetServiceProvider(ServiceProvider);
        }

        public void Update(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity);
            lock (sync)
            {
                if (!entitiesById.ContainsKey(entity.Id))
                {
                    AddWithEmbedded(entity);
                }
                else if (!ReferenceEquals(entitiesById[entity.Id], entity))
                {
                    entities.Remove(entitiesById[entity.Id]);
                    entitiesById[entity.Id] = entity;
                    entities.Add(entity);
                }
                changed.Add(entity.Id);
            }
            EntityReferenceResolver.Resolve(new[] { entity }, this);
        }

        public void Update(IEnumerable<EntityBase> updated)
        {
            ValidationHelper.IsNotNull(updated);
            foreach (EntityBase entity in updated.ToList())
            {
                Update(entity);
            }
        }

        public void Delete(EntityBase entity)
        {
            if (entity == null)
            {
                return;
            }
            lock (sync)
            {
                entitiesById.Remove(entity.Id);
                entities.Remove(entity);
                changed.Remove(entity.Id);
                deletedSinceSave.Add(entity);
            }
        }

        public void Delete(IEnumerable<EntityBase> deleted)
        {
            ValidationHelper.IsNotNull(deleted);
            foreach (EntityBase entity in deleted.ToList())
            {
                Delete(entity);
            }
        }

        public T[] GetAttachedEntitiesMappings<T>(EntityBase owner) where T : AttachedEntityMapping
        {
            ValidationHelper.IsNotNull(owner);
            return GetAll().OfType<T>().Where(m => m.OwnerEntityId == owner.Id).ToArray();
        }

        /// <summary>Saves the given entities (all when none given): runs each entity's saving hook, then validates every
        /// entity of the version; returns the errors found (a hook that throws gives an error, the others still run).</summary>
        public IReadOnlyList<ObjectValidationError> SaveChanges(IEnumerable<EntityBase> toSave = null)
        {
            List<EntityBase> saving = (toSave ?? GetAll()).ToList();
            foreach (EntityBase entity in saving)
            {
                Update(entity);
            }
            var savingContext = new EntitySavingContext(this, ServiceProvider);
            var saveErrors = new List<ObjectValidationError>();
            foreach (EntityBase entity in saving)
            {
                try
                {
                    entity.Save(savingContext);
                }
                catch (Exception exception)
                {
                    saveErrors.Add(new ObjectValidationError(ObjectValidationErrorType.ApplicationError,
                        $"Saving {entity.GetType().Name} '{entity.Name}' ({entity.Id}) failed: {exception.Message}", entity));
                }
            }
            IReadOnlyList<ObjectValidationError> errors = saveErrors.Concat(Validate()).ToList();
            List<EntityBase> deleted;
            lock (sync)
            {
                deleted = deletedSinceSave.ToList();
                deletedSinceSave.Clear();
            }
            Saved?.Invoke(deleted);
            return errors;
        }

        /// <summary>Validates every entity, on its own and within the version, then runs the version validators registered
        /// as <see cref="IConfigurationVersionValidator"/> services.</summary>
        public IReadOnlyList<ObjectValidationError> Validate()
        {
            var versionStore = new VersionEntityStore(GetAll());
            var errors = new List<ObjectValidationError>();
            foreach (EntityBase entity in GetAll())
            {
                var context = new ObjectValidationContext(entity, versionStore, ServiceProvider);
                try
                {
                    entity.Validate((IObjectValidationContext)context);
                    entity.Validate((IConfigurationVersionObjectValidationContext)context);
                }
                catch (Exception exception)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.ValidationCriticalError,
                        $"Validating {entity.GetType().Name} '{entity.Name}' ({entity.Id}) failed: {exception.Message}"));
                }
                errors.AddRange(context.Errors);
            }
            if (ServiceProvider?.TryGetService(typeof(IEnumerable<IConfigurationVersionValidator>)) is IEnumerable<IConfigurationVersionValidator> validators)
            {
                var versionContext = new ConfigurationVersionValidationContext(versionStore, ServiceProvider);
                foreach (IConfigurationVersionValidator validator in validators)
                {
                    try
                    {
                        validator.Validate(versionContext);
                    }
                    catch (Exception exception)
                    {
                        versionContext.AddError(new ObjectValidationError(ObjectValidationErrorType.ValidationCriticalError,
                            $"The validator {validator.GetType().Name} failed: {exception.Message}"));
                    }
                }
                errors.AddRange(versionContext.Errors);
            }
            return errors;
        }

        private void AddWithEmbedded(EntityBase entity)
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
            changed.Add(entity.Id);
            foreach (IEntityReference reference in entity.GetEntityReferences().Where(r => r.IsEmbedded && r.Instance != null))
            {
                reference.Instance.EmbeddingOwner ??= entity;
                AddWithEmbedded(reference.Instance);
            }
        }
    }

    /// <summary>The context entities are saved in.</summary>
    public partial class EntitySavingContext : IEntitySavingContext
    {
        public EntitySavingContext(IConfigurationRepository repository, IServiceProvider serviceProvider)
        {
            Repository = repository;
            ServiceProvider = serviceProvider;
        }

        public IConfigurationRepository Repository { get; }

        public IServiceProvider ServiceProvider { get; }

        public object TryGetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(Repository))
            {
                return Repository;
            }
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return ServiceProvider?.TryGetService(serviceType);
        }
    }
}
