// Stand-in for the Em2s platform's object graph helpers: walks an entity's data members to find the
// entities it embeds.
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>Says which data members a walk over an object graph follows.</summary>
    public abstract partial class ObjectVisitorContext
    {
        public abstract bool MustVisit(MemberInfo member);
    }

    /// <summary>Follows the members the configuration persists.</summary>
    public sealed partial class ConfigurationPersistableObjectVisitorContext : ObjectVisitorContext
    {
        public static ConfigurationPersistableObjectVisitorContext Instance { get; } = new ConfigurationPersistableObjectVisitorContext();

        public override bool MustVisit(MemberInfo member) => member.IsDefined(typeof(ConfigurationPersistableAttribute), true) || member.IsDefined(typeof(DataMemberAttribute), true);
    }
}

namespace FendaVia.Em2s
{
    public static partial class ObjectHelper
    {
        /// <summary>The entities and, recursively, the entities they embed (through owning references).</summary>
        public static IEnumerable<IEntityBase> FlattenEmbeddedEntities(this IEnumerable<IEntityBase> entities, ObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(entities);
            ValidationHelper.IsNotNull(context);
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var result = new List<IEntityBase>();
            foreach (IEntityBase entity in entities.Where(e => e != null))
            {
                Visit(entity, context, seen, result, 0);
            }
            return result;
        }

        private static void Visit(object instance, ObjectVisitorContext context, HashSet<object> seen, List<IEntityBase> result, int depth)
        {
            if (instance == null || depth > 16 || !seen.Add(instance))
            {
                return;
            }
            if (instance is IEntityBase entity)
            {
                result.Add(entity);
            }
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = instance.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (MemberInfo member in type.GetMembers(Flags))
                {
                    if (!(member is FieldInfo || member is PropertyInfo p && p.GetIndexParameters().Length == 0) || !context.MustVisit(member))
                    {
                        continue;
                    }
                    object value = member is PropertyInfo property ? property.GetValue(instance) : ((FieldInfo)member).GetValue(instance);
                    foreach (object child in EmbeddedChildren(value))
                    {
                        Visit(child, context, seen, result, depth + 1);
                    }
                }
            }
        }

        private static IEnumerable<object> EmbeddedChildren(object value)
        {
            switch (value)
            {
                case null:
                case string:
                    yield break;
                case IEntityReference reference:
                    if (reference.IsEmbedded && reference.Instance != null)
                    {
                        yield return reference.Instance;
                    }
                    yield break;
                case IEntityCollection:
                case EntityBase:
                    yield break;
                case System.Collections.IEnumerable items:
                    foreach (object item in items)
                    {
                        if (item is IEntityReference itemReference)
                        {
                            if (itemReference.IsEmbedded && itemReference.Instance != null)
                            {
                                yield return itemReference.Instance;
                            }
                        }
                        else if (item != null && item is not EntityBase && item.GetType().IsDefined(typeof(DataContractAttribute), true))
                        {
                            yield return item;
                        }
                    }
                    yield break;
                default:
                    if (value.GetType().IsDefined(typeof(DataContractAttribute), true) && !value.GetType().IsPrimitive)
                    {
                        yield return value;
                    }
                    yield break;
            }
        }
    }
}
