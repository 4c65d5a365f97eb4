// Stand-in for the Em2s platform's attached entities: a tag names an entity (e.g. a scalar time series)
// attached to an owner entity; repositories and auto-configuration contexts create them on demand.
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s
{
    /// <summary>The tag (key) and display name of an attached entity.</summary>
    public sealed partial class AttachedEntityTag
    {
        private AttachedEntityTag(string name, LocalizableString displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>The tag stored in the mapping.</summary>
        public string Name { get; }

        public LocalizableString DisplayName { get; }

        public static AttachedEntityTag Create(string name, LocalizableString displayName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            return new AttachedEntityTag(name, displayName ?? LocalizableString.FromString(name));
        }

        public override string ToString() => Name;
    }

    /// <summary>A scalar time series attached to an owner entity.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class AttachedScalarTimeSeriesMapping : AttachedEntityMapping<ScalarTimeSeries>
    {
        public ScalarTimeSeries TimeSeries
        {
            get => Entity;
            set => Entity = value;
        }
    }

    /// <summary>An attached scalar time series declared for all the entities of a type.</summary>
    public sealed class AttachedScalarTimeSeriesRegistration
    {
        public AttachedScalarTimeSeriesRegistration(Type entityType, AttachedEntityTag tag, Quantity quantity, Action<AttachedScalarTimeSeriesOptions> configure)
        {
            EntityType = entityType;
            Tag = tag;
            Quantity = quantity;
            Configure = configure;
        }

        public Type EntityType { get; }

        public AttachedEntityTag Tag { get; }

        public Quantity Quantity { get; }

        public Action<AttachedScalarTimeSeriesOptions> Configure { get; }
    }

    /// <summary>Lets a registration set up the time series created for an entity.</summary>
    public sealed class AttachedScalarTimeSeriesOptions
    {
        public AttachedScalarTimeSeriesOptions(ScalarTimeSeries entity, EntityBase owner)
        {
            Entity = entity;
            Owner = owner;
        }

        /// <summary>The time series being created.</summary>
        public ScalarTimeSeries Entity { get; }

        /// <summary>The entity it is attached to.</summary>
        public EntityBase Owner { get; }
    }

    public static class AttachedEntityExtensions
    {
        /// <summary>Creates an entity of type T attached to the owner under the tag, unless one is already attached
        /// under that tag; true when created.</summary>
        public static bool TryAttachEntity<T>(this IConfigurationRepository repository, EntityBase owner, AttachedEntityTag tag, out T entity)
            where T : EntityBase
        {
            return TryAttach(repository.GetAll(), repository.Add, owner, tag, out entity);
        }

        public static bool TryAttachScalarTimeSeries(this IConfigurationRepository repository, EntityBase owner, AttachedEntityTag tag, out ScalarTimeSeries series)
            => repository.TryAttachEntity(owner, tag, out series);

        public static bool TryAttachEntity<T>(this IAutoConfigurationVersionContext context, EntityBase owner, AttachedEntityTag tag, out T entity)
            where T : EntityBase
        {
            return TryAttach(context.Entities, context.AddEntity, owner, tag, out entity);
        }

        public static bool TryAttachScalarTimeSeries(this IAutoConfigurationVersionContext context, EntityBase owner, AttachedEntityTag tag, out ScalarTimeSeries series)
            => context.TryAttachEntity(owner, tag, out series);

        /// <summary>Declares a scalar time series attached to every entity of a type (created by <see cref="CreateAttachedScalarTimeSeries"/>).</summary>
        public static void RegisterAttachedScalarTimeSeries(this RuntimeInitializationContext context, Type entityType, AttachedEntityTag tag, Quantity quantity, Action<AttachedScalarTimeSeriesOptions> configure)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(entityType);
            ValidationHelper.IsNotNull(tag);
            context.Services.AddSingleton(new AttachedScalarTimeSeriesRegistration(entityType, tag, quantity, configure));
        }

        /// <summary>Creates the registered attached scalar time series that the repository's entities lack.</summary>
        public static int CreateAttachedScalarTimeSeries(this IConfigurationRepository repository, IEnumerable<AttachedScalarTimeSeriesRegistration> registrations)
        {
            int created = 0;
            foreach (AttachedScalarTimeSeriesRegistration registration in registrations)
            {
                foreach (EntityBase owner in repository.GetAll().Where(registration.EntityType.IsInstanceOfType).ToList())
                {
                    if (repository.TryAttachScalarTimeSeries(owner, registration.Tag, out ScalarTimeSeries series))
                    {
                        if (registration.Quantity != null)
                        {
                            series.Quantity = registration.Quantity;
                        }
                        registration.Configure?.Invoke(new AttachedScalarTimeSeriesOptions(series, owner));
                        created++;
                    }
                }
            }
            return created;
        }

        private static bool TryAttach<T>(IEnumerable<EntityBase> entities, Action<EntityBase> add, EntityBase owner, AttachedEntityTag tag, out T entity)
            where T : EntityBase
        {
            ValidationHelper.IsNotNull(owner);
            ValidationHelper.IsNotNull(tag);
            AttachedEntityMapping existing = entities.OfType<AttachedEntityMapping>()
                .FirstOrDefault(m => m.OwnerEntityId == owner.Id && m.Tag == tag.Name && m.MappedEntity is T);
            if (existing != null)
            {
                entity = (T)existing.MappedEntity;
                return false;
            }

            entity = Activator.CreateInstance<T>();
            entity.Name = tag.DisplayName?.Value ?? tag.Name;
            entity.Parent = owner;
            AttachedEntityMapping<T> mapping = typeof(T) == typeof(ScalarTimeSeries)
                ? (AttachedEntityMapping<T>)(object)new AttachedScalarTimeSeriesMapping()
                : new AttachedEntityMapping<T>();
            mapping.Name = tag.Name;
            mapping.Tag = tag.Name;
            mapping.OwnerEntity = owner;
            mapping.Entity = entity;
            add(entity);
            add(mapping);
            return true;
        }
    }
}
