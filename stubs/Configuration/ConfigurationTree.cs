// Stand-in for the Em2s configurator's configuration tree: the folders (node containers) and entity
// lists (entity containers) the configurator shows, and the parent / child entity types of its hierarchy.
namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>A node of the configuration tree.</summary>
    public abstract partial class ConfigurationTreeNode
    {
        private readonly List<ConfigurationTreeNode> children = new List<ConfigurationTreeNode>();

        public Guid Id { get; internal set; } = Guid.NewGuid();

        public string Name { get; internal set; }

        /// <summary>The name shown to users (a localizable string).</summary>
        public FendaVia.Em2s.LocalizableString DisplayName { get; internal set; }

        public string IconCssClass { get; internal set; }

        public bool ShowInAdvancedSection { get; internal set; }

        public int Order { get; internal set; }

        public ConfigurationTreeNode Parent { get; internal set; }

        public IReadOnlyList<ConfigurationTreeNode> Children => children.OrderBy(c => c.Order).ToList();

        /// <summary>Replaces the children of the node.</summary>
        public void SetChildren(IEnumerable<ConfigurationTreeNode> nodes)
        {
            children.Clear();
            foreach (ConfigurationTreeNode node in nodes ?? Enumerable.Empty<ConfigurationTreeNode>())
            {
                AddChild(node);
            }
        }

        internal void AddChild(ConfigurationTreeNode node)
        {
            node.Parent = this;
            children.Add(node);
        }

        internal IEnumerable<ConfigurationTreeNode> SelfAndDescendants()
        {
            yield return this;
            foreach (ConfigurationTreeNode descendant in children.SelectMany(c => c.SelfAndDescendants()))
            {
                yield return descendant;
            }
        }

        public override string ToString() => Name ?? GetType().Name;
    }

    /// <summary>A folder of the tree.</summary>
    public partial class NodeContainerNode : ConfigurationTreeNode
    {
        public static NodeBuilder<NodeContainerNode> Create() => new NodeBuilder<NodeContainerNode>(new NodeContainerNode());
    }

    /// <summary>The list of the entities of some types.</summary>
    public partial class EntityContainerNode : ConfigurationTreeNode
    {
        private readonly List<Type> entityTypes = new List<Type>();

        public IReadOnlyList<Type> EntityTypes => entityTypes;

        public bool HierarchicalMode { get; internal set; }

        public bool AllowsEntityCreation { get; internal set; } = true;

        public bool AllowsEntityDeletion { get; internal set; } = true;

        public static EntityContainerNodeBuilder Create<TEntity>() => Create(typeof(TEntity));

        public static EntityContainerNodeBuilder Create(Type entityType)
        {
            var node = new EntityContainerNode { Name = entityType.Name };
            node.entityTypes.Add(entityType);
            return new EntityContainerNodeBuilder(node);
        }

        internal void AddEntityType(Type type)
        {
            if (!entityTypes.Contains(type))
            {
                entityTypes.Add(type);
            }
        }
    }

    /// <summary>Builds a node.</summary>
    public partial class NodeBuilder<TNode>
        where TNode : ConfigurationTreeNode
    {
        public NodeBuilder(TNode node)
        {
            Node = node;
        }

        protected TNode Node { get; }

        public NodeBuilder<TNode> WithId(Guid id)
        {
            Node.Id = id;
            return this;
        }

        public NodeBuilder<TNode> WithDisplayName(FendaVia.Em2s.LocalizableString displayName)
        {
            Node.DisplayName = displayName;
            return this;
        }

        public NodeBuilder<TNode> WithName(string name)
        {
            Node.Name = name;
            return this;
        }

        public NodeBuilder<TNode> WithIconCssClass(string iconCssClass)
        {
            Node.IconCssClass = iconCssClass;
            return this;
        }

        public NodeBuilder<TNode> WithShowInAdvancedSection(bool showInAdvancedSection)
        {
            Node.ShowInAdvancedSection = showInAdvancedSection;
            return this;
        }

        public TNode Build() => Node;
    }

    /// <summary>Builds an entity container node.</summary>
    public partial class EntityContainerNodeBuilder
    {
        public EntityContainerNodeBuilder(EntityContainerNode node)
        {
            Node = node;
        }

        protected EntityContainerNode Node { get; }

        public EntityContainerNodeBuilder WithId(Guid id)
        {
            Node.Id = id;
            return this;
        }

        public EntityContainerNodeBuilder WithDisplayName(FendaVia.Em2s.LocalizableString displayName)
        {
            Node.DisplayName = displayName;
            return this;
        }

        public EntityContainerNodeBuilder WithName(string name)
        {
            Node.Name = name;
            return this;
        }

        public EntityContainerNodeBuilder WithIconCssClass(string iconCssClass)
        {
            Node.IconCssClass = iconCssClass;
            return this;
        }

        public EntityContainerNodeBuilder WithShowInAdvancedSection(bool showInAdvancedSection)
        {
            Node.ShowInAdvancedSection = showInAdvancedSection;
            return this;
        }

        public EntityContainerNodeBuilder WithEntityType(Type entityType)
        {
            Node.AddEntityType(entityType);
            return this;
        }

        public EntityContainerNodeBuilder WithHierarchicalMode(bool hierarchicalMode)
        {
            Node.HierarchicalMode = hierarchicalMode;
            return this;
        }

        public EntityContainerNodeBuilder AllowEntityCreation(bool allow)
        {
            Node.AllowsEntityCreation = allow;
            return this;
        }

        public EntityContainerNodeBuilder AllowEntityDeletion(bool allow)
        {
            Node.AllowsEntityDeletion = allow;
            return this;
        }

        public EntityContainerNode Build() => Node;
    }
}

namespace Lordetro.Em2s.Configuration.Services
{
    using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

    /// <summary>Declares nodes of the configuration tree.</summary>
    public partial interface IConfigurationTreeServiceBuilder
    {
        void Configure(IConfigurationTreeService treeService);
    }

    /// <summary>The child entity types allowed under an entity type.</summary>
    public partial class HierarchyTypeBuilder
    {
        private readonly List<Type> childTypes = new List<Type>();
        private readonly Dictionary<Type, FendaVia.Em2s.LocalizableString> folders = new Dictionary<Type, FendaVia.Em2s.LocalizableString>();

        public HierarchyTypeBuilder(Type parentType)
        {
            ParentType = parentType;
        }

        public Type ParentType { get; }

        public IReadOnlyList<Type> ChildTypes => childTypes;

        /// <summary>Child types shown in their own folder, with the folder's name.</summary>
        public IReadOnlyDictionary<Type, FendaVia.Em2s.LocalizableString> Folders => folders;

        public HierarchyTypeBuilder AddChildInHierarchy<TChild>() => AddChildInHierarchy(typeof(TChild));

        public HierarchyTypeBuilder AddChildInHierarchy(Type childType)
        {
            if (!childTypes.Contains(childType))
            {
                childTypes.Add(childType);
            }
            return this;
        }

        /// <summary>Allows the child type, shown in a folder of its own.</summary>
        public HierarchyTypeBuilder AddChildInHierarchyAsFolder<TChild>(FendaVia.Em2s.LocalizableString folderName)
        {
            Type childType = typeof(TChild);
            AddChildInHierarchy(childType);
            folders[childType] = folderName;
            return this;
        }
    }

    /// <summary>The configuration tree.</summary>
    public partial interface IConfigurationTreeService
    {
        IReadOnlyList<ConfigurationTreeNode> GetRootNodes();

        void AddNode(ConfigurationTreeNode node, Guid? parentNodeId = null, int? nodeOrder = null);

        NodeContainerNode GetSystemNode();

        NodeContainerNode GetModelsNode();

        NodeContainerNode GetReportsAndPublicationNode();

        NodeContainerNode GetSpatialConfigurationNode();

        HierarchyTypeBuilder HierarchyForType<TParent>();

        IReadOnlyList<HierarchyTypeBuilder> Hierarchies { get; }
    }

    public partial class ConfigurationTreeService : IConfigurationTreeService
    {
        private readonly List<ConfigurationTreeNode> roots = new List<ConfigurationTreeNode>();
        private readonly Dictionary<Type, HierarchyTypeBuilder> hierarchies = new Dictionary<Type, HierarchyTypeBuilder>();
        private readonly NodeContainerNode systemNode;
        private readonly NodeContainerNode modelsNode;
        private readonly NodeContainerNode reportsAndPublicationNode;
        private readonly NodeContainerNode spatialNode;

        public ConfigurationTreeService()
        {
            systemNode = AddStandardNode("System", 100);
            modelsNode = AddStandardNode("Models", 50);
            reportsAndPublicationNode = AddStandardNode("ReportsAndPublication", 60);
            spatialNode = AddStandardNode("Spatial", 70);
        }

        /// <summary>Creates the service and runs the builders on it.</summary>
        public static ConfigurationTreeService Build(IEnumerable<IConfigurationTreeServiceBuilder> builders)
        {
            var service = new ConfigurationTreeService();
            foreach (IConfigurationTreeServiceBuilder builder in builders)
            {
                builder.Configure(service);
            }
            return service;
        }

        public IReadOnlyList<HierarchyTypeBuilder> Hierarchies => hierarchies.Values.ToList();

        public IReadOnlyList<ConfigurationTreeNode> GetRootNodes() => roots.OrderBy(r => r.Order).ToList();

        public void AddNode(ConfigurationTreeNode node, Guid? parentNodeId = null, int? nodeOrder = null)
        {
            ArgumentNullException.ThrowIfNull(node);
            if (nodeOrder.HasValue)
            {
                node.Order = nodeOrder.Value;
            }
            if (parentNodeId.HasValue)
            {
                ConfigurationTreeNode parent = roots.SelectMany(r => r.SelfAndDescendants()).FirstOrDefault(n => n.Id == parentNodeId.Value)
                    ?? throw new InvalidOperationException($"No node {parentNodeId} in the configuration tree.");
                parent.AddChild(node);
            }
            else
            {
                roots.Add(node);
            }
        }

        public NodeContainerNode GetSystemNode() => systemNode;

        public NodeContainerNode GetModelsNode() => modelsNode;

        public NodeContainerNode GetReportsAndPublicationNode() => reportsAndPublicationNode;

        public NodeContainerNode GetSpatialConfigurationNode() => spatialNode;

        public HierarchyTypeBuilder HierarchyForType<TParent>()
        {
            if (!hierarchies.TryGetValue(typeof(TParent), out HierarchyTypeBuilder builder))
            {
                builder = new HierarchyTypeBuilder(typeof(TParent));
                hierarchies.Add(typeof(TParent), builder);
            }
            return builder;
        }

        private NodeContainerNode AddStandardNode(string name, int order)
        {
            NodeContainerNode node = NodeContainerNode.Create().WithName(name).Build();
            node.Order = order;
            roots.Add(node);
            return node;
        }
    }
}
