// Stand-in for the Em2s configurator's entity repository service (entities of the current version found
// by type and identifier) and asset synchronisation contracts.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace Lordetro.Em2s.Configuration.Services
{
    /// <summary>Selects entities by types (any of them) and identifier.</summary>
    public partial class EntityCriteria
    {
        public ICollection<Type> Types { get; } = new List<Type>();

        public Guid? EntityId { get; set; }

        public bool IsMatch(EntityBase entity)
        {
            return entity != null
                && (!EntityId.HasValue || entity.Id == EntityId.Value)
                && (Types.Count == 0 || Types.Any(t => t.IsInstanceOfType(entity)));
        }
    }

    /// <summary>The entities of the configuration being edited.</summary>
    public partial interface IEntityRepository
    {
        EntityBase[] GetEntitiesFromRepository(EntityCriteria criteria);
    }

    /// <summary>The file an asset connector received, given to the entities it synchronises.</summary>
    public partial class AssetConnectorContext
    {
        public AssetConnectorContext(byte[] assetConnectorFileContent)
        {
            AssetConnectorFileContent = assetConnectorFileContent;
        }

        public byte[] AssetConnectorFileContent { get; }
    }

    /// <summary>An entity that updates the configuration from an asset file.</summary>
    public partial interface IAssetSynchronizationEntity
    {
        Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context);
    }

    /// <summary>What a synchronisation changed.</summary>
    public sealed partial class AssetProviderSynchronizationResult
    {
        internal AssetProviderSynchronizationResult(IReadOnlyList<EntityBase> added, IReadOnlyList<EntityBase> updated, IReadOnlyList<EntityBase> deleted)
        {
            AddedEntities = added;
            UpdatedEntities = updated;
            DeletedEntities = deleted;
        }

        public IReadOnlyList<EntityBase> AddedEntities { get; }

        public IReadOnlyList<EntityBase> UpdatedEntities { get; }

        public IReadOnlyList<EntityBase> DeletedEntities { get; }
    }

    public sealed partial class AssetProviderSynchronizationResultBuilder
    {
        private readonly List<EntityBase> added = new List<EntityBase>();
        private readonly List<EntityBase> updated = new List<EntityBase>();
        private readonly List<EntityBase> deleted = new List<EntityBase>();

        private AssetProviderSynchronizationResultBuilder()
        {
        }

        public static AssetProviderSynchronizationResultBuilder Create() => new AssetProviderSynchronizationResultBuilder();

        public AssetProviderSynchronizationResultBuilder WithAddedEntities(IEnumerable<EntityBase> entities)
        {
            added.AddRange(entities ?? Enumerable.Empty<EntityBase>());
            return this;
        }

        public AssetProviderSynchronizationResultBuilder WithUpdatedEntities(IEnumerable<EntityBase> entities)
        {
            updated.AddRange(entities ?? Enumerable.Empty<EntityBase>());
            return this;
        }

        public AssetProviderSynchronizationResultBuilder WithDeletedEntities(IEnumerable<EntityBase> entities)
        {
            deleted.AddRange(entities ?? Enumerable.Empty<EntityBase>());
            return this;
        }

        public AssetProviderSynchronizationResult Build() => new AssetProviderSynchronizationResult(added.ToList(), updated.ToList(), deleted.ToList());
    }
}

namespace FendaVia.Em2s.Configuration
{
    using Lordetro.Em2s.Configuration.Services;

    public partial class ConfigurationRepository : IEntityRepository
    {
        public EntityBase[] GetEntitiesFromRepository(EntityCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria);
            return GetAll().Where(criteria.IsMatch).ToArray();
        }
    }
}

namespace FendaVia.Em2s.Metadata
{
    /// <summary>Tags a type of the model (e.g. "em2s.hidden-type").</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
    public sealed class MetadataTagAttribute : Attribute
    {
        public MetadataTagAttribute(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }
    }

    public abstract partial class TypeMetadataBase
    {
        /// <summary>The tags given to the type with <see cref="MetadataTagAttribute"/>.</summary>
        public IReadOnlyList<string> Tags => ClrType.GetCustomAttributes(typeof(MetadataTagAttribute), false).Cast<MetadataTagAttribute>().Select(a => a.Tag).ToList();
    }
}

namespace FendaVia.Em2s
{
    /// <summary>Base of an application's configuration (settings read at start).</summary>
    public abstract partial class EntityApplicationConfigurationBase
    {
    }

    public static partial class TypeExtensions
    {
        /// <summary>Creates an instance of the type with its parameterless constructor (public or not).</summary>
        public static object Instantiate(this Type type)
        {
            ValidationHelper.IsNotNull(type);
            return Activator.CreateInstance(type, nonPublic: true);
        }
    }
}

namespace Lordetro.Em2s.Application.Entities
{
    /// <summary>An equipment of the platform's entity model.</summary>
    public partial interface IEquipment : IEntityBase
    {
    }
}

namespace FendaVia.Em2s
{
    public static partial class TypeExtensions
    {
        private static readonly HashSet<Type> NumericTypes = new HashSet<Type>
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
        };

        /// <summary>True for the numeric types (and their nullable forms).</summary>
        public static bool IsNumeric(this Type type)
        {
            ValidationHelper.IsNotNull(type);
            return NumericTypes.Contains(Nullable.GetUnderlyingType(type) ?? type);
        }
    }

    public static partial class SortOrderExtensions
    {
        /// <summary>Sorts in the given order.</summary>
        public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, SortOrder order)
        {
            return order == SortOrder.Descending ? source.OrderByDescending(keySelector) : source.OrderBy(keySelector);
        }
    }
}
