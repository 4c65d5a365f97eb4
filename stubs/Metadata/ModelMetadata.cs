// Stand-in for the Em2s platform's model metadata: the registered entity / object types and their
// data members, discovered by reflection from the DataContract attributes.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Metadata
{
    public partial interface IModelMetadata
    {
        /// <summary>The registered types.</summary>
        IReadOnlyList<TypeMetadataBase> Types { get; }

        /// <summary>The metadata of a type (registered or not).</summary>
        TypeMetadataBase GetTypeMetadata(Type clrType);
    }

    /// <summary>An application that exposes its model metadata.</summary>
    public partial interface IMetadataApplication
    {
        IModelMetadata Model { get; }
    }

    /// <summary>Metadata of one data member.</summary>
    public partial class PropertyMetadata
    {
        public PropertyMetadata(MemberInfo member)
        {
            Member = member;
            var dataMember = member.GetCustomAttribute<DataMemberAttribute>(true);
            Name = member.Name;
            DataMemberName = dataMember != null ? dataMember.Name ?? member.Name : null;
            DisplayName = member.GetCustomAttributes(true).OfType<DisplayNameAttribute>().Select(a => a.DisplayName).FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? DataMemberName ?? Name;
            IsConfigurationPersistable = member.IsDefined(typeof(ConfigurationPersistableAttribute), true);
            IsExecutionPersistable = member.IsDefined(typeof(FendaVia.Em2s.Execution.ExecutionPersistableAttribute), true);
            PropertyType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
        }

        public MemberInfo Member { get; }

        public string Name { get; }

        /// <summary>The data contract name of the member, null when the member is not a data member.</summary>
        public string DataMemberName { get; }

        public string DisplayName { get; }

        public Type PropertyType { get; }

        public bool IsConfigurationPersistable { get; }

        public bool IsExecutionPersistable { get; }

        public bool IsEntityReference => typeof(IEntityReference).IsAssignableFrom(PropertyType);

        public bool IsEntityCollection => typeof(IEntityCollection).IsAssignableFrom(PropertyType);

        public object GetValue(object instance)
        {
            ValidationHelper.IsNotNull(instance);
            return Member is PropertyInfo p ? p.GetValue(instance) : ((FieldInfo)Member).GetValue(instance);
        }

        public void SetValue(object instance, object value)
        {
            ValidationHelper.IsNotNull(instance);
            if (Member is PropertyInfo p)
            {
                p.SetValue(instance, value);
            }
            else
            {
                ((FieldInfo)Member).SetValue(instance, value);
            }
        }
    }

    /// <summary>Metadata of one type of the model.</summary>
    public abstract partial class TypeMetadataBase
    {
        private IReadOnlyList<PropertyMetadata> properties;

        protected TypeMetadataBase(Type clrType, IModelMetadata model)
        {
            ClrType = clrType;
            Model = model;
            var contract = clrType.GetCustomAttribute<DataContractAttribute>(false);
            DataContractName = contract?.Name ?? clrType.Name;
            DataContractNamespace = contract?.Namespace;
        }

        public Type ClrType { get; }

        public IModelMetadata Model { get; }

        public string Name => ClrType.Name;

        public string FullName => ClrType.FullName;

        public string DataContractName { get; }

        public string DataContractNamespace { get; }

        /// <summary>The data contract full name (namespace/name).</summary>
        public string DataContractFullName => DataContractNamespace == null ? DataContractName : DataContractNamespace.TrimEnd('/') + "/" + DataContractName;

        public bool IsAbstract => ClrType.IsAbstract;

        public bool IsEntity => typeof(EntityBase).IsAssignableFrom(ClrType);

        /// <summary>The data members of the type, its base types' included.</summary>
        public IReadOnlyList<PropertyMetadata> Properties => properties ??= DiscoverProperties();

        public TypeMetadataBase BaseType => ClrType.BaseType == null || ClrType.BaseType == typeof(object) ? null : Model.GetTypeMetadata(ClrType.BaseType);

        /// <summary>The registered types that derive (directly or not) from this one.</summary>
        public IReadOnlyList<TypeMetadataBase> GetAllDerivedTypes()
        {
            return Model.Types.Where(t => t.ClrType != ClrType && ClrType.IsAssignableFrom(t.ClrType)).ToList();
        }

        public PropertyMetadata GetProperty(string name)
        {
            return Properties.FirstOrDefault(p => p.Name == name) ?? Properties.FirstOrDefault(p => p.DataMemberName == name);
        }

        public override string ToString() => FullName;

        private IReadOnlyList<PropertyMetadata> DiscoverProperties()
        {
            var list = new List<PropertyMetadata>();
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = new List<Type>();
            for (Type t = ClrType; t != null && t != typeof(object); t = t.BaseType)
            {
                types.Insert(0, t);
            }
            foreach (Type t in types)
            {
                foreach (MemberInfo member in t.GetMembers(Flags))
                {
                    if ((member is PropertyInfo property && property.GetIndexParameters().Length == 0 || member is FieldInfo)
                        && member.IsDefined(typeof(DataMemberAttribute), true))
                    {
                        list.Add(new PropertyMetadata(member));
                    }
                }
            }
            return list;
        }
    }

    /// <summary>Metadata of an entity or object type.</summary>
    public partial class ObjectTypeMetadata : TypeMetadataBase
    {
        public ObjectTypeMetadata(Type clrType, IModelMetadata model)
            : base(clrType, model)
        {
        }
    }

    /// <summary>The model: the registered types (entities, attached properties, mappings...).</summary>
    public partial class ModelMetadata : IModelMetadata
    {
        private readonly ConcurrentDictionary<Type, TypeMetadataBase> metadataByType = new ConcurrentDictionary<Type, TypeMetadataBase>();
        private readonly List<Type> registered = new List<Type>();
        private readonly object sync = new object();

        public ModelMetadata()
        {
        }

        public ModelMetadata(IEnumerable<Type> types)
        {
            foreach (Type type in types ?? Enumerable.Empty<Type>())
            {
                Register(type);
            }
        }

        public IReadOnlyList<TypeMetadataBase> Types
        {
            get
            {
                lock (sync)
                {
                    return registered.Select(GetTypeMetadata).ToList();
                }
            }
        }

        /// <summary>Registers a type (and its base types that are data contracts).</summary>
        public void Register(Type type)
        {
            ValidationHelper.IsNotNull(type);
            lock (sync)
            {
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    Type registeredType = t.IsGenericType && t.ContainsGenericParameters ? null : t;
                    if (registeredType != null && !registered.Contains(registeredType))
                    {
                        registered.Add(registeredType);
                    }
                }
            }
        }

        public TypeMetadataBase GetTypeMetadata(Type clrType)
        {
            ValidationHelper.IsNotNull(clrType);
            return metadataByType.GetOrAdd(clrType, t => new ObjectTypeMetadata(t, this));
        }

        /// <summary>The metadata of the registered type with that data contract full name (or CLR full name).</summary>
        public TypeMetadataBase GetTypeMetadata(string fullName)
        {
            return Types.FirstOrDefault(t => t.DataContractFullName == fullName || t.FullName == fullName);
        }
    }
}
