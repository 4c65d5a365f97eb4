// Stand-in for the Em2s platform's entity base class and entity contract: every configured object
// (entity) has an identifier, a name, an optional parent, attached properties and validation / save hooks.
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>What every entity exposes.</summary>
    public partial interface IEntityBase
    {
        Guid Id { get; }

        string Name { get; }

        string Mnemonic { get; }

        string Description { get; }

        Guid? ParentId { get; }
    }

    /// <summary>The data contract namespace of the platform's entity types.</summary>
    public static class Em2sDataContract
    {
        public const string Namespace = "http://schemas.fendavia.com/em2s/entities";
    }

    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public abstract partial class EntityBase : IEntityBase, IContextualValidatableObject
    {
        [DataMember(Name = "Parent", EmitDefaultValue = false)]
        private EntityReference<EntityBase> parentReference;

        [DataMember(Name = "AttachedProperties", EmitDefaultValue = false)]
        private Collection<AttachedProperty> attachedProperties;

        protected EntityBase()
        {
            Id = Guid.NewGuid();
        }

        [DataMember]
        [ConfigurationPersistable]
        public Guid Id { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [ConfigurationPersistable]
        public string Mnemonic { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [ConfigurationPersistable]
        public string Description { get; set; }

        /// <summary>The parent entity (organisation, model, owner...), resolved through the entity store.</summary>
        public EntityBase Parent
        {
            get => parentReference?.Instance;
            set
            {
                parentReference ??= new EntityReference<EntityBase>();
                parentReference.Instance = value;
            }
        }

        public Guid? ParentId => parentReference?.Id;

        /// <summary>The entity that embeds this one (set by the store / repository that holds both).</summary>
        public EntityBase EmbeddingOwner { get; internal set; }

        /// <summary>The top of the entity's ancestors (through parents and embedding owners); the entity itself when it has none.</summary>
        public EntityBase GetRoot()
        {
            EntityBase current = this;
            var visited = new HashSet<EntityBase>();
            while (visited.Add(current) && (current.Parent ?? current.EmbeddingOwner) is EntityBase up)
            {
                current = up;
            }
            return current;
        }

        /// <summary>The names of the entity's ancestors and its own, joined by " / ".</summary>
        public string GetFullName()
        {
            var names = new List<string>();
            var visited = new HashSet<EntityBase>();
            for (EntityBase current = this; current != null && visited.Add(current); current = current.Parent ?? current.EmbeddingOwner)
            {
                names.Insert(0, current.Name ?? current.GetType().Name);
            }
            return string.Join(" / ", names);
        }

        /// <summary>The properties attached to the entity by other modules.</summary>
        public Collection<AttachedProperty> AttachedProperties => attachedProperties ??= new Collection<AttachedProperty>();

        /// <summary>The services of the application the entity lives in (set by the entity store or repository).</summary>
        public IServiceProvider ServiceProvider { get; private set; }

        /// <summary>Called by the store / repository that holds the entity.</summary>
        protected internal void SetServiceProvider(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            foreach (AttachedProperty property in AttachedProperties.Where(p => p != null))
            {
                property.Attach(this);
            }
        }

        /// <summary>
        /// Validates the entity on its own and adds the errors to the context: the validation attributes of its properties, its data
        /// members that validate themselves, then (as DataAnnotations' Validator, once the properties pass their attributes) its own checks.
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);
            if (EntityReflection.ValidateMembers(this, context))
            {
                var errors = new List<ObjectValidationError>();
                OnValidate(errors);
                foreach (ObjectValidationError error in errors)
                {
                    context.AddError(error);
                }
                OnValidate(context);
            }
            foreach (AttachedProperty property in AttachedProperties.Where(p => p != null))
            {
                property.Validate(context);
            }
        }

        /// <summary>Validates the entity within the whole configuration version.</summary>
        public void Validate(IConfigurationVersionObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);
            var errors = new List<ObjectValidationError>();
            OnValidateVersionContext(new ReadOnlyCollection<IEntityBase>(context.EntityStore.Cast<IEntityBase>().ToList()), errors);
            foreach (ObjectValidationError error in errors)
            {
                context.AddError(error);
            }
            OnValidate(context);
        }

        /// <summary>Runs the entity's own saving hook (and its attached properties').</summary>
        public void Save(IEntitySavingContext context)
        {
            OnSave(context);
            foreach (AttachedProperty property in AttachedProperties.Where(p => p != null))
            {
                property.Save(context);
            }
        }

        protected virtual void OnValidate(ICollection<ObjectValidationError> errors)
        {
        }

        protected virtual void OnValidate(IObjectValidationContext context)
        {
        }

        protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
        }

        protected virtual void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
        }

        protected virtual void OnSave(IEntitySavingContext context)
        {
        }

        public override string ToString() => Name ?? GetType().Name;

        /// <summary>The data members as the constructor set them, kept while the entity is deserialised.</summary>
        private Dictionary<MemberInfo, object> builtMembers;

        /// <summary>
        /// Runs the entity's parameterless constructor before its data members are read (the serializer runs none), so that
        /// field initialisers, constructor defaults and the series that the constructor gives a coded compute method are
        /// there as when the entity is built in code; keeps the data members as the constructor set them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            ConstructorInfo constructor = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor == null)
            {
                return;
            }
            constructor.Invoke(this, null);
            builtMembers = EntityReflection.GetDataMemberValuesByMember(this);
        }

        /// <summary>Gives the deserialised series that took the place of series built with a coded compute method that method.</summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (builtMembers == null)
            {
                return;
            }
            Dictionary<MemberInfo, object> built = builtMembers;
            builtMembers = null;
            EntityReflection.TakeCodedComputeMethods(built, this, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        /// <summary>Every entity reference the entity holds (its data members), for the store to resolve.</summary>
        internal IEnumerable<IEntityReference> GetEntityReferences()
        {
            return EntityReflection.GetReferences(this);
        }
    }

    /// <summary>Finds the entity references held by an object's data members.</summary>
    internal static class EntityReflection
    {
        private static readonly Dictionary<Type, MemberInfo[]> MembersByType = new Dictionary<Type, MemberInfo[]>();

        public static IEnumerable<object> GetDataMemberValues(object instance)
        {
            foreach (MemberInfo member in GetDataMembers(instance.GetType()))
            {
                yield return GetValue(member, instance);
            }
        }

        /// <summary>The values of an object's data members, by member.</summary>
        public static Dictionary<MemberInfo, object> GetDataMemberValuesByMember(object instance)
        {
            var values = new Dictionary<MemberInfo, object>();
            foreach (MemberInfo member in GetDataMembers(instance.GetType()))
            {
                values[member] = GetValue(member, instance);
            }
            return values;
        }

        /// <summary>
        /// Pairs the data members an entity's constructor set (<paramref name="built"/>) with those it has now, and gives each
        /// series now in the place of a series built with a coded compute method that method; follows embedded entities.
        /// </summary>
        public static void TakeCodedComputeMethods(Dictionary<MemberInfo, object> built, object instance, HashSet<object> visited)
        {
            if (!visited.Add(instance))
            {
                return;
            }
            foreach (KeyValuePair<MemberInfo, object> pair in built)
            {
                object builtValue = pair.Value is IEntityReference builtReference ? builtReference.Instance : pair.Value;
                object value = GetValue(pair.Key, instance);
                value = value is IEntityReference reference ? reference.Instance : value;
                if (builtValue == null || value == null || ReferenceEquals(builtValue, value))
                {
                    continue;
                }
                if (builtValue is TimeSeries.TimeSeriesBase builtSeries && value is TimeSeries.TimeSeriesBase series)
                {
                    series.TakeCodedComputeMethod(builtSeries);
                }
                if (builtValue is EntityBase builtEntity && value is EntityBase entity && builtEntity.GetType() == entity.GetType())
                {
                    TakeCodedComputeMethods(GetDataMemberValuesByMember(builtEntity), entity, visited);
                }
            }
        }

        /// <summary>
        /// Applies the validation attributes of the object's properties (non-public ones too), each error naming the property by its display
        /// name; then validates the data members, and the items of data-member collections, that validate themselves, the same way (entities,
        /// entity references and attached properties are validated on their own). Tells whether the object's properties passed.
        /// </summary>
        public static bool ValidateMembers(object instance, IObjectValidationContext context)
        {
            bool valid = true;
            foreach (PropertyInfo property in ReflectionTools.GetProperties(instance.GetType()))
            {
                foreach (ValidationAttribute attribute in property.GetCustomAttributes<ValidationAttribute>(true))
                {
                    var validationContext = new ValidationContext(instance) { DisplayName = AttributeHelper.GetDisplayName(property), MemberName = property.Name };
                    ValidationResult result = attribute.GetValidationResult(property.GetValue(instance), validationContext);
                    if (result != ValidationResult.Success)
                    {
                        context.AddPropertyError(property, result.ErrorMessage);
                        valid = false;
                    }
                }
            }
            foreach (object value in GetDataMemberValues(instance))
            {
                IEnumerable<object> items = value is System.Collections.IEnumerable collection && value is not string ? collection.Cast<object>() : new[] { value };
                foreach (IContextualValidatableObject member in items.OfType<IContextualValidatableObject>().Where(m => m is not EntityBase && m is not AttachedProperty))
                {
                    if (ValidateMembers(member, context))
                    {
                        member.Validate(context);
                    }
                }
            }
            return valid;
        }

        private static object GetValue(MemberInfo member, object instance)
            => member is PropertyInfo p ? (p.GetIndexParameters().Length == 0 ? p.GetValue(instance) : null) : ((FieldInfo)member).GetValue(instance);

        public static IEnumerable<IEntityReference> GetReferences(object instance)
        {
            foreach (MemberInfo member in GetDataMembers(instance.GetType()))
            {
                object value = GetValue(member, instance);
                if (value is IEntityReference reference)
                {
                    yield return reference;
                }
                else if (value is System.Collections.IEnumerable items && value is not string)
                {
                    foreach (object item in items)
                    {
                        if (item is IEntityReference itemReference)
                        {
                            yield return itemReference;
                        }
                    }
                }
            }
        }

        private static MemberInfo[] GetDataMembers(Type type)
        {
            lock (MembersByType)
            {
                if (!MembersByType.TryGetValue(type, out MemberInfo[] members))
                {
                    var list = new List<MemberInfo>();
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        foreach (MemberInfo member in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if ((member is PropertyInfo || member is FieldInfo) && member.IsDefined(typeof(DataMemberAttribute), true))
                            {
                                list.Add(member);
                            }
                        }
                    }
                    members = list.ToArray();
                    MembersByType[type] = members;
                }
                return members;
            }
        }
    }
}
