// Stand-in for the Em2s platform's attached properties (settings another module attaches to an
// entity, stored with it) and attached entity mappings (an entity, e.g. a time series, tagged onto an owner).
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public abstract partial class AttachedProperty
    {
        /// <summary>The entity the property is attached to.</summary>
        public EntityBase OwnerEntity { get; private set; }

        /// <summary>The services of the application the owner lives in.</summary>
        public IServiceProvider ServiceProvider => OwnerEntity?.ServiceProvider;

        /// <summary>Called by the owner when it is loaded or when the property is added to it.</summary>
        public void Attach(EntityBase owner)
        {
            OwnerEntity = owner;
        }

        internal void Validate(IObjectValidationContext context)
        {
            if (this is IContextualValidatableObject validatable)
            {
                validatable.Validate(context);
            }
        }

        internal void Save(IEntitySavingContext context) => OnSave(context);

        protected virtual void OnSave(IEntitySavingContext context)
        {
        }
    }

    /// <summary>An attached property for entities of type TEntity.</summary>
    [DataContract(Name = "AttachedPropertyOf{0}", Namespace = Em2sDataContract.Namespace)]
    public abstract partial class AttachedProperty<TEntity> : AttachedProperty
        where TEntity : class
    {
        public TEntity Entity => OwnerEntity as TEntity;
    }

    /// <summary>Tags an entity (the attached entity) onto an owner entity.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public abstract partial class AttachedEntityMapping : EntityBase
    {
        private EntityReference<EntityBase> ownerEntityReference;

        /// <summary>The reference to the owner entity (its data member).</summary>
        [DataMember(Name = "OwnerEntity")]
        [ConfigurationPersistable]
        public EntityReference<EntityBase> OwnerEntityReference
        {
            get => ownerEntityReference ??= new EntityReference<EntityBase>();
            set => ownerEntityReference = value;
        }

        [DataMember]
        [ConfigurationPersistable]
        public string Tag { get; set; }

        public EntityBase OwnerEntity
        {
            get => OwnerEntityReference.Instance;
            set => OwnerEntityReference.Instance = value;
        }

        public Guid? OwnerEntityId => OwnerEntityReference.Id;

        /// <summary>The entity the mapping is attached to (its owner).</summary>
        public EntityBase AttachedEntity => OwnerEntity;

        /// <summary>Identifier of the mapped entity.</summary>
        public abstract Guid? AttachedEntityId { get; }

        /// <summary>The mapped entity.</summary>
        public abstract EntityBase MappedEntity { get; }
    }

    [DataContract(Name = "AttachedEntityMappingOf{0}", Namespace = Em2sDataContract.Namespace)]
    public partial class AttachedEntityMapping<TEntity> : AttachedEntityMapping
        where TEntity : EntityBase
    {
        private EntityReference<TEntity> entityReference;

        /// <summary>The reference to the mapped entity (its data member).</summary>
        [DataMember(Name = "Entity")]
        [ConfigurationPersistable]
        public EntityReference<TEntity> EntityReference
        {
            get => entityReference ??= new EntityReference<TEntity>();
            set => entityReference = value;
        }

        public TEntity Entity
        {
            get => EntityReference.Instance;
            set => EntityReference.Instance = value;
        }

        public override Guid? AttachedEntityId => EntityReference.Id;

        public override EntityBase MappedEntity => Entity;
    }
}
