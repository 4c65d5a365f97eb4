// Stand-in for the Em2s platform's hierarchy views (FendaVia.Em2s.Hierarchies): a view of a built
// hierarchy, node by node, with parents; a hierarchy view filters it (e.g. by user rights).
namespace FendaVia.Em2s.Hierarchies
{
    /// <summary>A node of a built hierarchy, as seen through a view.</summary>
    public sealed partial class HierarchyNodeView
    {
        private readonly List<HierarchyNodeView> children;

        /// <summary>A view of the node with the given children (they take this view as parent).</summary>
        public HierarchyNodeView(HierarchyNode node, IReadOnlyList<HierarchyNodeView> children)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            this.children = (children ?? Array.Empty<HierarchyNodeView>()).Where(c => c != null).ToList();
            foreach (HierarchyNodeView child in this.children)
            {
                child.Parent = this;
            }
            Hierarchy = node.Hierarchy ?? this.children.Select(c => c.Hierarchy).FirstOrDefault(h => h != null);
        }

        public HierarchyNode Node { get; }

        public Guid Id => Node.Id;

        public LocalizableString Name => Node.Name;

        public HierarchyDefinition Hierarchy { get; private set; }

        public HierarchyNodeView Parent { get; private set; }

        public IReadOnlyList<HierarchyNodeView> Children => children;

        public bool HasChildren => children.Count > 0;

        /// <summary>Makes the view of a whole built node tree.</summary>
        public static HierarchyNodeView CreateFrom(HierarchyNode root, HierarchyDefinition hierarchy = null)
        {
            ArgumentNullException.ThrowIfNull(root);
            return CreateFrom(root, hierarchy, new HashSet<HierarchyNode>(ReferenceEqualityComparer.Instance));
        }

        /// <summary>This node or the first node below it (depth first) that has the id.</summary>
        public HierarchyNodeView Find(Guid id) => FirstOrDefault(view => view.Id == id);

        public HierarchyNodeView FirstOrDefault(Func<HierarchyNodeView, bool> predicate)
        {
            ArgumentNullException.ThrowIfNull(predicate);
            var pending = new Stack<HierarchyNodeView>();
            pending.Push(this);
            while (pending.Count > 0)
            {
                HierarchyNodeView view = pending.Pop();
                if (predicate(view))
                {
                    return view;
                }
                for (int i = view.children.Count - 1; i >= 0; i--)
                {
                    pending.Push(view.children[i]);
                }
            }
            return null;
        }

        /// <summary>The path from the root down to this node.</summary>
        public HierarchyPath GetAncestors()
        {
            var nodes = new List<HierarchyNodeView>();
            for (HierarchyNodeView view = this; view != null; view = view.Parent)
            {
                nodes.Insert(0, view);
            }
            return new HierarchyPath(nodes);
        }

        public override string ToString() => Node.ToString();

        private static HierarchyNodeView CreateFrom(HierarchyNode node, HierarchyDefinition hierarchy, HashSet<HierarchyNode> path)
        {
            // A node reached again below itself is shown without its children, so a cycle ends.
            if (!path.Add(node))
            {
                return new HierarchyNodeView(node, Array.Empty<HierarchyNodeView>()) { Hierarchy = hierarchy ?? node.Hierarchy };
            }
            var childViews = node.Children.Select(child => CreateFrom(child, hierarchy, path)).ToList();
            path.Remove(node);
            var view = new HierarchyNodeView(node, childViews);
            view.Hierarchy = hierarchy ?? view.Hierarchy;
            return view;
        }
    }

    /// <summary>The nodes from the root of a hierarchy down to a node.</summary>
    public sealed partial class HierarchyPath
    {
        public const string Separator = " > ";

        public HierarchyPath(IReadOnlyList<HierarchyNodeView> nodes)
        {
            Nodes = nodes ?? Array.Empty<HierarchyNodeView>();
        }

        public IReadOnlyList<HierarchyNodeView> Nodes { get; }

        /// <summary>The names of the nodes, root first, joined by " > ".</summary>
        public string FullName => string.Join(Separator, Nodes.Select(n => n.Name.Value));

        public override string ToString() => FullName;
    }

    public static partial class HierarchyNodeViewExtensions
    {
        /// <summary>The entities of the nodes below the view (not the view itself) that are of the type.</summary>
        public static IEnumerable<TEntity> SelectEntities<TEntity>(this HierarchyNodeView view)
        {
            if (view == null)
            {
                yield break;
            }
            var pending = new Queue<HierarchyNodeView>(view.Children);
            while (pending.Count > 0)
            {
                HierarchyNodeView current = pending.Dequeue();
                if (current.Node is EntityHierarchyNode entityNode && entityNode.Entity is TEntity entity)
                {
                    yield return entity;
                }
                foreach (HierarchyNodeView child in current.Children)
                {
                    pending.Enqueue(child);
                }
            }
        }

        /// <summary>The nearest ancestor of the view whose entity is of the type, or null.</summary>
        public static HierarchyNodeView FindParent<TEntity>(this HierarchyNodeView view)
        {
            for (HierarchyNodeView parent = view?.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Node is EntityHierarchyNode entityNode && entityNode.Entity is TEntity)
                {
                    return parent;
                }
            }
            return null;
        }
    }

    /// <summary>Filters the view of a hierarchy (what a user sees of it).</summary>
    public partial interface IHierarchyView
    {
        /// <summary>The filtered view, or null when nothing of it is visible.</summary>
        HierarchyNodeView Filter(HierarchyNodeView root);
    }

    /// <summary>The platform's own view: everything is visible.</summary>
    public partial class HierarchyView : IHierarchyView
    {
        public HierarchyNodeView Filter(HierarchyNodeView root) => root;
    }

    public partial class HierarchyViewCreateOptions
    {
        /// <param name="definition">The hierarchy to view.</param>
        /// <param name="userName">The user the view is for; null for the current user.</param>
        public HierarchyViewCreateOptions(HierarchyDefinition definition, string userName)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            UserName = userName;
        }

        public HierarchyDefinition Definition { get; }

        public string UserName { get; }
    }

    public partial interface IHierarchyViewFactory
    {
        IHierarchyView Create(HierarchyViewCreateOptions options);
    }

    /// <summary>Hands out the registered hierarchy view (with its decorators).</summary>
    public partial class HierarchyViewFactory : IHierarchyViewFactory
    {
        private readonly IHierarchyView view;

        public HierarchyViewFactory(IHierarchyView view)
        {
            this.view = view;
        }

        public IHierarchyView Create(HierarchyViewCreateOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            return view;
        }
    }
}
