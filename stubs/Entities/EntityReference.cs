// Stand-in for the Em2s platform's entity references: a data member that points at another entity
// by its identifier (resolved through the entity store), or owns (embeds) it.
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>Finds an entity by its identifier (an entity store, a configuration repository).</summary>
    public interface IEntityResolver
    {
        EntityBase FindEntity(Guid id);
    }

    public partial interface IEntityReference
    {
        /// <summary>Identifier of the referenced entity, null when none.</summary>
        Guid? Id { get; }

        /// <summary>The referenced entity.</summary>
        EntityBase Instance { get; }

        /// <summary>True when the reference owns the entity (the entity is stored inside its owner).</summary>
        bool IsEmbedded { get; }

        /// <summary>The type of the entities the reference may point at.</summary>
        Type EntityType { get; }

        /// <summary>Resolves the identifier into the instance.</summary>
        void Resolve(IEntityResolver resolver);
    }

    [DataContract(Name = "EntityReferenceOf{0}", Namespace = Em2sDataContract.Namespace)]
    public partial class EntityReference<T> : IEntityReference
    {
        private T instance;

        [DataMember(Name = "Id", EmitDefaultValue = false)]
        private Guid? id;

        public EntityReference()
        {
        }

        /// <param name="owns">True when the reference owns (embeds) the entity.</param>
        public EntityReference(bool owns)
        {
            IsEmbedded = owns;
        }

        [DataMember(Name = "Embedded", EmitDefaultValue = false)]
        public bool IsEmbedded { get; private set; }

        /// <summary>The embedded entity, serialised inside its owner.</summary>
        [DataMember(Name = "Instance", EmitDefaultValue = false)]
        private EntityBase EmbeddedInstance
        {
            get => IsEmbedded ? instance as EntityBase : null;
            set
            {
                if (value is T typed)
                {
                    instance = typed;
                }
            }
        }

        public Guid? Id
        {
            get => instance is IEntityBase entity ? entity.Id : id;
            set
            {
                if (instance is IEntityBase entity && entity.Id != value)
                {
                    instance = default;
                }
                id = value;
            }
        }

        public T Instance
        {
            get => instance;
            set
            {
                instance = value;
                id = (value as IEntityBase)?.Id;
            }
        }

        public bool HasValue => Id.HasValue;

        EntityBase IEntityReference.Instance => instance as EntityBase;

        Type IEntityReference.EntityType => typeof(T);

        public void Resolve(IEntityResolver resolver)
        {
            if (instance == null && id.HasValue && resolver != null && resolver.FindEntity(id.Value) is T found)
            {
                instance = found;
            }
        }

        public override string ToString() => instance?.ToString() ?? id?.ToString() ?? string.Empty;
    }

    /// <summary>A data member that points at several entities, each through an entity reference.</summary>
    [DataContract(Name = "EntityCollectionOf{0}", Namespace = Em2sDataContract.Namespace)]
    public partial class EntityCollection<T> : IEnumerable<EntityReference<T>>, IEntityCollection
    {
        [DataMember(Name = "References", EmitDefaultValue = false)]
        private List<EntityReference<T>> references = new List<EntityReference<T>>();

        private List<EntityReference<T>> References => references ??= new List<EntityReference<T>>();

        /// <summary>The referenced entities, in order (changes go to the references).</summary>
        public Collection<T> Collection => new Collection<T>(new InstanceList(this));

        public int Count => References.Count;

        public IReadOnlyList<Guid> Ids => References.Where(r => r.Id.HasValue).Select(r => r.Id.Value).ToList();

        public void Add(T entity) => References.Add(new EntityReference<T> { Instance = entity });

        void IEntityCollection.Resolve(IEntityResolver resolver)
        {
            foreach (EntityReference<T> reference in References)
            {
                reference.Resolve(resolver);
            }
        }

        IEnumerable<EntityBase> IEntityCollection.Entities => References.Select(r => r.Instance).OfType<EntityBase>();

        public IEnumerator<EntityReference<T>> GetEnumerator() => References.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The instances of the references, as a list.</summary>
        private sealed class InstanceList : IList<T>
        {
            private readonly EntityCollection<T> owner;

            public InstanceList(EntityCollection<T> owner)
            {
                this.owner = owner;
            }

            private List<EntityReference<T>> Items => owner.References;

            public T this[int index]
            {
                get => Items[index].Instance;
                set => Items[index] = new EntityReference<T> { Instance = value };
            }

            public int Count => Items.Count;

            public bool IsReadOnly => false;

            public void Add(T item) => Items.Add(new EntityReference<T> { Instance = item });

            public void Clear() => Items.Clear();

            public bool Contains(T item) => IndexOf(item) >= 0;

            public void CopyTo(T[] array, int arrayIndex)
            {
                foreach (T item in this)
                {
                    array[arrayIndex++] = item;
                }
            }

            public IEnumerator<T> GetEnumerator() => Items.Select(r => r.Instance).ToList().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public int IndexOf(T item) => Items.FindIndex(r => EqualityComparer<T>.Default.Equals(r.Instance, item));

            public void Insert(int index, T item) => Items.Insert(index, new EntityReference<T> { Instance = item });

            public bool Remove(T item)
            {
                int index = IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                Items.RemoveAt(index);
                return true;
            }

            public void RemoveAt(int index) => Items.RemoveAt(index);
        }
    }

    /// <summary>Lets the store resolve an entity collection without knowing its item type.</summary>
    public interface IEntityCollection
    {
        IEnumerable<EntityBase> Entities { get; }

        void Resolve(IEntityResolver resolver);
    }
}
