// Stand-in for the Em2s platform's reflection helpers (property lookup, entity-reference detection, known types, display names).
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Force.DeepCloner;

namespace FendaVia.Em2s
{
    /// <summary>Reflection helpers: properties of a type, property of an expression, deep copies, instances.</summary>
    public static partial class ReflectionHelper
    {
        /// <summary>The public instance properties of the type (those of its interfaces too when it is an interface).</summary>
        public static IEnumerable<PropertyInfo> GetProperties(Type type) => ReflectionTools.GetProperties(type);

        /// <summary>The property an expression such as <c>s =&gt; s.DataScale</c> reads.</summary>
        public static PropertyInfo GetProperty<T>(Expression<Func<T, object>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }
            Expression body = expression.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }
            if (body is MemberExpression member && member.Member is PropertyInfo property)
            {
                return property;
            }
            throw new ArgumentException("The expression must read a property.", nameof(expression));
        }

        /// <summary>A deep copy of the object graph.</summary>
        public static T DeepClone<T>(T value) => value == null ? value : value.DeepClone();

        /// <summary>A new instance made by the parameterless constructor (public or not), or an uninitialised one when the type has none.</summary>
        public static object InstantiateOrGetUninitialized(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    /// <summary>Reflection extension methods on members and types.</summary>
    public static partial class MemberInfoExtensions
    {
        /// <summary>The values of the entity's properties that are <typeparamref name="T"/> (see <see cref="ReflectionTools.GetPropertiesInstances{T}(object)"/>).</summary>
        public static IEnumerable<T> GetPropertiesInstances<T>(this EntityBase entity) => ReflectionTools.GetPropertiesInstances<T>(entity);

        /// <summary>The display name of a member: its localisable / display-name attribute, else its name.</summary>
        public static LocalizableString GetDisplayName(this MemberInfo member) => LocalizableString.FromString(AttributeHelper.GetDisplayName(member));

        /// <summary>The display text of an enum value (its localisable member name, else its name).</summary>
        public static string GetDisplayValue(this Enum value) => EnumHelper.GetEnumLocalizableDisplayName(value);
    }

    /// <summary>Reads display attributes.</summary>
    public static partial class AttributeHelper
    {
        /// <summary>The display name of a member (localisable display name, [DisplayName], [Display(Name)]), else its name.</summary>
        public static string GetDisplayName(MemberInfo member)
        {
            if (member == null)
            {
                throw new ArgumentNullException(nameof(member));
            }
            var enumMember = member.GetCustomAttribute<LocalizableEnumMemberDisplayNameAttribute>(false);
            if (enumMember != null)
            {
                return enumMember.LocalizableDisplayName;
            }
            var displayName = member.GetCustomAttribute<DisplayNameAttribute>(true);
            if (displayName != null && !string.IsNullOrEmpty(displayName.DisplayName))
            {
                return displayName.DisplayName;
            }
            var display = member.GetCustomAttribute<DisplayAttribute>(true);
            string name = display?.GetName();
            return string.IsNullOrEmpty(name) ? member.Name : name;
        }
    }

    /// <summary>Finds types at run time: known types of data contracts, types by name.</summary>
    public static partial class TypeLoaderHelper
    {
        /// <summary>The concrete types of the loaded assemblies that derive from <typeparamref name="T"/> (itself included when concrete).</summary>
        public static Type[] GetKnownTypes<T>() => GetKnownTypes(typeof(T));

        /// <summary>The concrete types of the loaded assemblies that derive from one of the given types.</summary>
        public static Type[] GetKnownTypes(params Type[] baseTypes)
        {
            if (baseTypes == null || baseTypes.Length == 0)
            {
                return Type.EmptyTypes;
            }
            return GetLoadedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => baseTypes.Any(b => b != null && b.IsAssignableFrom(t)))
                .Distinct()
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToArray();
        }

        /// <summary>Creates an instance of the type of the given name (assembly-qualified or full name).</summary>
        public static T CreateInstance<T>(string typeName)
        {
            Type type = FindType(typeName) ?? throw new TypeLoadException("Type '" + typeName + "' not found.");
            if (!typeof(T).IsAssignableFrom(type))
            {
                throw new InvalidCastException("Type '" + type.FullName + "' is not a " + typeof(T).FullName + ".");
            }
            return (T)Activator.CreateInstance(type, nonPublic: true);
        }

        /// <summary>The type of the given name (assembly-qualified, full or short name) among the loaded assemblies; null when none.</summary>
        private static Type FindType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            Type type = Type.GetType(typeName, false);
            if (type != null)
            {
                return type;
            }
            List<Type> types = GetLoadedTypes().ToList();
            return types.FirstOrDefault(t => t.FullName == typeName) ?? types.FirstOrDefault(t => t.Name == typeName);
        }

        private static IEnumerable<Type> GetLoadedTypes()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    yield return type;
                }
            }
        }
    }

    /// <summary>XML namespaces of the platform's data contracts.</summary>
    public static partial class XmlNamespaces
    {
        public const string Em2s = "http://schemas.fendavia.com/em2s/1.0.0";
    }
}

namespace FendaVia
{
    using FendaVia.Em2s;

    /// <summary>Display texts of enum values.</summary>
    public static partial class EnumHelper
    {
        /// <summary>The localisable display name of the enum member (its resource text), else the member name.</summary>
        public static string GetEnumLocalizableDisplayName(Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field == null ? name : AttributeHelper.GetDisplayName(field);
        }
    }
}
