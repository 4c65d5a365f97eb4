// Stand-in for the Em2s platform's hierarchy service (FendaVia.Em2s.Hierarchies): named hierarchy
// builders (registered with the Hierarchy feature or at run time) build their hierarchy on first
// use; the service hands out its definition, its nodes (through a view) and paths.
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Hierarchies
{
    /// <summary>What a builder is given when it builds its hierarchy.</summary>
    public partial interface IHierarchyBuilderContext
    {
        HierarchyDefinition Definition { get; }

        System.IServiceProvider ServiceProvider { get; }
    }

    public partial class HierarchyBuilderContext : IHierarchyBuilderContext
    {
        public HierarchyBuilderContext(HierarchyDefinition definition, System.IServiceProvider serviceProvider)
        {
            Definition = definition;
            ServiceProvider = serviceProvider;
        }

        public HierarchyDefinition Definition { get; }

        public System.IServiceProvider ServiceProvider { get; }
    }

    /// <summary>Builds the nodes of a hierarchy.</summary>
    public partial interface IHierarchyBuilder
    {
        HierarchyNode Build(IHierarchyBuilderContext context);
    }

    /// <summary>A builder that names its hierarchy (registered with the Hierarchy feature).</summary>
    public partial interface INamedHierarchyBuilder : IHierarchyBuilder
    {
        string Name { get; }
    }

    /// <summary>A named hierarchy builder type registered with the Hierarchy feature.</summary>
    public sealed class NamedHierarchyBuilderRegistration
    {
        public NamedHierarchyBuilderRegistration(Type builderType)
        {
            BuilderType = builderType;
        }

        public Type BuilderType { get; }
    }

    public partial interface IHierarchyService
    {
        /// <summary>Registers (or replaces) the builder of the named hierarchy.</summary>
        void Register(string name, IHierarchyBuilder builder);

        /// <summary>The definition of the named hierarchy, or null when none is registered.</summary>
        HierarchyDefinition GetDefinition(string name);

        /// <summary>The root of the hierarchy, seen through the view (all of it when none).</summary>
        HierarchyNodeView GetRootNode(HierarchyDefinition definition, IHierarchyView view = null);

        /// <summary>The node of the hierarchy with the id, seen through the view; null when not found.</summary>
        HierarchyNodeView GetNode(HierarchyDefinition definition, Guid id, IHierarchyView view = null);

        /// <summary>The path (names joined by " > ") of the node with the id in the named hierarchy;
        /// empty when not found.</summary>
        string ConstructPathFromHierarchy(string hierarchyName, Guid id);

        /// <summary>The path of the entity's node in the hierarchy (no nodes when not found).</summary>
        HierarchyPath GetEntityPath(HierarchyDefinition hierarchy, Guid entityId);
    }

    public partial class HierarchyService : IHierarchyService
    {
        private readonly object sync = new object();
        private readonly System.IServiceProvider serviceProvider;
        private readonly IReadOnlyList<NamedHierarchyBuilderRegistration> registrations;
        private readonly Dictionary<string, Func<IHierarchyBuilder>> builders = new Dictionary<string, Func<IHierarchyBuilder>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HierarchyDefinition> definitions = new Dictionary<string, HierarchyDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HierarchyNode> builtRoots = new Dictionary<string, HierarchyNode>(StringComparer.OrdinalIgnoreCase);
        private bool registeredBuildersCreated;

        public HierarchyService(IEnumerable<NamedHierarchyBuilderRegistration> registrations, System.IServiceProvider serviceProvider)
        {
            this.registrations = (registrations ?? Enumerable.Empty<NamedHierarchyBuilderRegistration>()).ToList();
            this.serviceProvider = serviceProvider;
        }

        public void Register(string name, IHierarchyBuilder builder)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            ArgumentNullException.ThrowIfNull(builder);
            lock (sync)
            {
                builders[name] = () => builder;
                definitions[name] = new HierarchyDefinition(name, builder.GetType());
                builtRoots.Remove(name);
            }
        }

        /// <summary>Forgets the built nodes of the named hierarchy (all when null): the next use builds again.</summary>
        public void Invalidate(string name = null)
        {
            lock (sync)
            {
                if (name == null)
                {
                    builtRoots.Clear();
                }
                else
                {
                    builtRoots.Remove(name);
                }
            }
        }

        public HierarchyDefinition GetDefinition(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (sync)
            {
                CreateRegisteredBuilders();
                return definitions.TryGetValue(name, out HierarchyDefinition definition) ? definition : null;
            }
        }

        public HierarchyNodeView GetRootNode(HierarchyDefinition definition, IHierarchyView view = null)
        {
            ArgumentNullException.ThrowIfNull(definition);
            HierarchyNode root = GetBuiltRoot(definition.Name);
            HierarchyNodeView rootView = HierarchyNodeView.CreateFrom(root, GetDefinition(definition.Name) ?? definition);
            return view == null ? rootView : view.Filter(rootView);
        }

        public HierarchyNodeView GetNode(HierarchyDefinition definition, Guid id, IHierarchyView view = null)
        {
            return GetRootNode(definition, view)?.Find(id);
        }

        public string ConstructPathFromHierarchy(string hierarchyName, Guid id)
        {
            HierarchyDefinition definition = GetDefinition(hierarchyName)
                ?? throw new HierarchyNotFoundException($"Hierarchy {hierarchyName} has not been found");
            HierarchyNodeView node = GetNode(definition, id);
            return node == null ? string.Empty : ToPath(node).FullName;
        }

        public HierarchyPath GetEntityPath(HierarchyDefinition hierarchy, Guid entityId)
        {
            ArgumentNullException.ThrowIfNull(hierarchy);
            HierarchyNodeView node = GetRootNode(hierarchy)
                .FirstOrDefault(view => view.Node is EntityHierarchyNode entityNode && entityNode.Entity.Id == entityId)
                ?? GetNode(hierarchy, entityId);
            return node == null ? new HierarchyPath(Array.Empty<HierarchyNodeView>()) : ToPath(node);
        }

        /// <summary>The path of the node without the virtual root.</summary>
        private static HierarchyPath ToPath(HierarchyNodeView node)
        {
            return new HierarchyPath(node.GetAncestors().Nodes.Where(n => n.Node is not VirtualRootHierarchyNode).ToList());
        }

        private HierarchyNode GetBuiltRoot(string name)
        {
            Func<IHierarchyBuilder> createBuilder;
            HierarchyDefinition definition;
            lock (sync)
            {
                CreateRegisteredBuilders();
                if (builtRoots.TryGetValue(name, out HierarchyNode built))
                {
                    return built;
                }
                if (!builders.TryGetValue(name, out createBuilder))
                {
                    throw new HierarchyNotFoundException($"Hierarchy {name} has not been found");
                }
                definition = definitions[name];
            }

            // A builder registered by type is made anew for each build, so it reads the entities as they are now.
            HierarchyNode root = createBuilder().Build(new HierarchyBuilderContext(definition, serviceProvider))
                ?? new VirtualRootHierarchyNode(LocalizableString.FromString(name), Enumerable.Empty<HierarchyNode>());
            root.SetHierarchy(definition);
            lock (sync)
            {
                builtRoots[name] = root;
            }
            return root;
        }

        private void CreateRegisteredBuilders()
        {
            if (registeredBuildersCreated)
            {
                return;
            }
            registeredBuildersCreated = true;
            foreach (NamedHierarchyBuilderRegistration registration in registrations)
            {
                Type builderType = registration.BuilderType;
                Func<IHierarchyBuilder> createBuilder = () => (INamedHierarchyBuilder)(serviceProvider.GetService(builderType)
                    ?? ActivatorUtilities.CreateInstance(serviceProvider, builderType));
                string name;
                try
                {
                    name = ((INamedHierarchyBuilder)createBuilder()).Name;
                }
                catch (Exception exception)
                {
                    // One builder that cannot be made must not hide the other hierarchies.
                    System.Diagnostics.Trace.TraceError($"Hierarchy builder {builderType} could not be created: {exception}");
                    continue;
                }
                if (!builders.ContainsKey(name))
                {
                    builders[name] = createBuilder;
                    definitions[name] = new HierarchyDefinition(name, builderType);
                }
            }
        }
    }
}
