// Stand-in for the Em2s platform's reflection helpers over entity types: their properties (public or
// not, base types' included), entity references and entity collections.
using System.Reflection;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    public static partial class ReflectionTools
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The instance properties of the type and of its base types (public or not, indexers excluded), most derived first.</summary>
        public static PropertyInfo[] GetProperties(Type type)
        {
            ValidationHelper.IsNotNull(type);
            var properties = new List<PropertyInfo>();
            var names = new HashSet<string>();
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (PropertyInfo property in current.GetProperties(InstanceMembers))
                {
                    if (property.GetIndexParameters().Length == 0 && (property.GetMethod?.IsPrivate == true || names.Add(property.Name)))
                    {
                        properties.Add(property);
                    }
                }
            }
            return properties.ToArray();
        }

        /// <summary>The properties of the type whose type is (or derives from) the given property type.</summary>
        public static PropertyInfo[] GetProperties(Type type, Type propertyType)
        {
            ValidationHelper.IsNotNull(propertyType);
            return GetProperties(type).Where(p => propertyType.IsAssignableFrom(p.PropertyType)).ToArray();
        }

        /// <summary>The non-null values of the instance's properties of type T.</summary>
        public static IEnumerable<T> GetPropertiesInstances<T>(object instance)
        {
            if (instance == null)
            {
                return Enumerable.Empty<T>();
            }
            return GetProperties(instance.GetType(), typeof(T)).Select(p => p.GetValue(instance)).OfType<T>().ToList();
        }

        /// <summary>True for an entity reference type.</summary>
        public static bool IsReference(this Type type) => type != null && typeof(IEntityReference).IsAssignableFrom(type);

        /// <summary>True for an entity collection type.</summary>
        public static bool IsEntityCollection(this Type type) => type != null && typeof(IEntityCollection).IsAssignableFrom(type);

        /// <summary>True for a data member (a member the entity's data contract persists).</summary>
        public static bool IsDataMember(this MemberInfo member) => member != null && member.IsDefined(typeof(DataMemberAttribute), true);
    }
}
