// Stand-in for the Em2s platform's hierarchy model (FendaVia.Em2s.Hierarchies): the nodes a
// hierarchy builder returns, and the definitions that name the hierarchies.
namespace FendaVia.Em2s.Hierarchies
{
    /// <summary>Names a hierarchy (and the builder type that makes it, when known).</summary>
    public partial class HierarchyDefinition : IEquatable<HierarchyDefinition>
    {
        public HierarchyDefinition(string name)
            : this(name, (Type)null)
        {
        }

        public HierarchyDefinition(string name, Type builderType)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            Name = name;
            BuilderType = builderType;
        }

        public string Name { get; }

        public Type BuilderType { get; }

        public static implicit operator string(HierarchyDefinition definition) => definition?.Name;

        public bool Equals(HierarchyDefinition other) =>
            other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as HierarchyDefinition);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name);

        public override string ToString() => Name;
    }

    /// <summary>A node of a hierarchy; the children are appended by the builder.</summary>
    public partial class HierarchyNode
    {
        private readonly List<HierarchyNode> children;

        public HierarchyNode(LocalizableString name)
            : this(name, Enumerable.Empty<HierarchyNode>())
        {
        }

        public HierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children)
            : this(name, children, null)
        {
        }

        /// <param name="id">The node's id; a new one when null.</param>
        public HierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children, Guid? id)
            : this(name, children, id, false)
        {
        }

        /// <param name="id">The node's id; a new one when null.</param>
        /// <param name="isGroup">True for a node that only groups its children (e.g. "Series").</param>
        public HierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children, Guid? id, bool isGroup)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            this.children = (children ?? Enumerable.Empty<HierarchyNode>()).Where(c => c != null).ToList();
            IsGroup = isGroup;
            Id = id ?? Guid.NewGuid();
        }

        public Guid Id { get; protected set; }

        public LocalizableString Name { get; set; }

        /// <summary>True for a node that only groups its children.</summary>
        public bool IsGroup { get; }

        /// <summary>The hierarchy the node belongs to, set when the hierarchy is built.</summary>
        public HierarchyDefinition Hierarchy { get; internal set; }

        public IReadOnlyList<HierarchyNode> Children => children;

        public bool HasChildren => children.Count > 0;

        public void AppendChild(HierarchyNode child)
        {
            ArgumentNullException.ThrowIfNull(child);
            children.Add(child);
        }

        public override string ToString() => Name.Value;

        internal void SetHierarchy(HierarchyDefinition hierarchy)
        {
            var visited = new HashSet<HierarchyNode>(ReferenceEqualityComparer.Instance);
            var pending = new Stack<HierarchyNode>();
            pending.Push(this);
            while (pending.Count > 0)
            {
                HierarchyNode node = pending.Pop();
                if (!visited.Add(node))
                {
                    continue;
                }
                node.Hierarchy = hierarchy;
                foreach (HierarchyNode child in node.children)
                {
                    pending.Push(child);
                }
            }
        }
    }

    /// <summary>A node that stands for an entity; it takes the entity's id and name.</summary>
    public partial class EntityHierarchyNode : HierarchyNode
    {
        public EntityHierarchyNode(EntityBase entity)
            : this(entity, Enumerable.Empty<HierarchyNode>())
        {
        }

        public EntityHierarchyNode(EntityBase entity, IEnumerable<HierarchyNode> children)
            : this(entity, children, null)
        {
        }

        /// <param name="name">The node's name; the entity's name when null.</param>
        protected EntityHierarchyNode(EntityBase entity, IEnumerable<HierarchyNode> children, LocalizableString name)
            : base(name ?? LocalizableString.FromString(entity?.Name ?? string.Empty), children, entity?.Id ?? throw new ArgumentNullException(nameof(entity)))
        {
            Entity = entity;
        }

        public EntityBase Entity { get; }
    }

    /// <summary>The root of a hierarchy that stands for no entity.</summary>
    public partial class VirtualRootHierarchyNode : HierarchyNode
    {
        public VirtualRootHierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children)
            : base(name, children)
        {
        }
    }

    public class HierarchyNotFoundException : Exception
    {
        public HierarchyNotFoundException(string message)
            : base(message)
        {
        }
    }
}
