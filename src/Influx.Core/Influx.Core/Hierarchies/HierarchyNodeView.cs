/*
 * A read-only view over a HierarchyNode tree that adds parent links. CreateFrom builds views
 * bottom-up, creating children first. Each ChildCollection constructor records the owning view as
 * a parent of every child, so a view passed as a child to several views lists all of them.
 * GetAncestors follows these links to every root and returns one HierarchyPath per route.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Hierarchies
{
    public sealed class HierarchyNodeView
    {
        private readonly HierarchyNode node;
        private readonly HierarchyNodeView.ChildCollection children;
        private readonly HierarchyNodeView.ParentCollection parents = new HierarchyNodeView.ParentCollection();

        /// <summary>
        /// Children are copied to an array, so the view's shape is fixed here. Building a view also
        /// adds it to each child's Parents, and that link stays. Entity is set only for entity
        /// nodes and is otherwise null.
        /// </summary>
        public HierarchyNodeView(HierarchyNode node, IReadOnlyList<HierarchyNodeView> children)
        {
            ValidationHelper.IsNotNull(node);
            ValidationHelper.AllItemsAreNotNull(children);
            this.node = node;
            this.children = new HierarchyNodeView.ChildCollection(this, ((IEnumerable<HierarchyNodeView>)children).ToArray<HierarchyNodeView>());
            if (node is EntityHierarchyNode)
            {
                this.Entity = ((EntityHierarchyNode)node).Entity;
            }
        }

        public System.Guid Id => this.Node.Id;

        public bool Selectable => this.Node.Selectable;

        public LocalizableString Name => this.Node.Name;

        /// <summary>
        /// Counts view children fixed at construction. Nodes added later to the underlying
        /// HierarchyNode do not appear.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return this.Children.Count > 0;
            }
        }

        public HierarchyNode Node => this.node;

        public IEntityBase Entity { get; private set; }

        public ReadOnlyCollection<HierarchyNodeView> Parents => (ReadOnlyCollection<HierarchyNodeView>)this.parents;

        public ReadOnlyCollection<HierarchyNodeView> Children => (ReadOnlyCollection<HierarchyNodeView>)this.children;

        public static HierarchyNodeView CreateFrom(HierarchyNode root)
        {
            ValidationHelper.IsNotNull(root);
            return HierarchyNodeView.CreateFromInternal(root);
        }

        public HierarchyNodeView Find(Guid id)
        {
            ValidationHelper.IsValidId(id);
            return this.FirstOrDefault((Func<HierarchyNodeView, bool>)(node => node.Id == id));
        }

        /// <summary>
        /// Views without an entity are skipped, and the match is on the entity's Id, not the
        /// view's.
        /// </summary>
        public HierarchyNodeView FindEntity(Guid id) => this.FirstOrDefault((Func<HierarchyNodeView, bool>)(node => node.Entity != null && node.Entity.Id == id));

        public HierarchyNodeView FirstOrDefault(Func<HierarchyNodeView, bool> predicate)
        {
            ValidationHelper.IsNotNull(predicate);
            if (predicate(this))
            {
                return this;
            }
            foreach (HierarchyNodeView child in this.Children)
            {
                HierarchyNodeView hierarchyNodeView = child.FirstOrDefault(predicate);
                if (hierarchyNodeView != null)
                {
                    return hierarchyNodeView;
                }
            }
            return (HierarchyNodeView)null;
        }

        /// <summary>
        /// Returns one path for each route to a root. If C's parent is B and B's parent is the root
        /// A, the stack holds C, B, A, and Stack.ToArray gives A, B, C, root first. If C has
        /// parents B1 and B2 under A, the result is A, B1, C and A, B2, C. A view with no parents
        /// yields one path containing only itself.
        /// </summary>
        public IReadOnlyList<HierarchyPath> GetAncestors()
        {
            var visitedNodes = new Stack<HierarchyNodeView>();
            var list = new List<HierarchyPath>();
            this.FindAncestors(list, visitedNodes);
            return (IReadOnlyList<HierarchyPath>)list;
        }

        public override string ToString() => this.Node.ToString();

        private static HierarchyNodeView CreateFromInternal(HierarchyNode node)
        {
            var list = new List<HierarchyNodeView>();
            foreach (HierarchyNode child in node.Children)
            {
                list.Add(HierarchyNodeView.CreateFromInternal(child));
            }
            return new HierarchyNodeView(node, (IReadOnlyList<HierarchyNodeView>)list);
        }

        private void FindAncestors(
          List<HierarchyPath> foundPaths,
          Stack<HierarchyNodeView> visitedNodes)
        {
            // Each Push is matched by the Pop at the end, so the stack always holds exactly the
            // current route from the starting view.
            visitedNodes.Push(this);
            if (this.Parents.Count > 0)
            {
                foreach (HierarchyNodeView parent in this.Parents)
                {
                    parent.FindAncestors(foundPaths, visitedNodes);
                }
            }
            else
            {
                var hierarchyPath = new HierarchyPath(visitedNodes.ToArray());
                foundPaths.Add(hierarchyPath);
            }
            visitedNodes.Pop();
        }

        /// <summary>
        /// Built once per view and never grown. Its only job beyond wrapping the array is to record
        /// the owner in each child's Parents.
        /// </summary>
        private sealed class ChildCollection : ReadOnlyCollection<HierarchyNodeView>
        {
            public ChildCollection(
              HierarchyNodeView owner,
              IList<HierarchyNodeView> nodes)
              : base(nodes)
            {
                ValidationHelper.IsNotNull(owner);
                ValidationHelper.AllItemsAreNotNull((IEnumerable<HierarchyNodeView>)nodes);
                foreach (HierarchyNodeView node in (IEnumerable<HierarchyNodeView>)nodes)
                {
                    node.parents.Add(owner);
                }
            }
        }

        /// <summary>
        /// Starts empty and grows only through Add, called when a ChildCollection includes this
        /// view.
        /// </summary>
        private sealed class ParentCollection : ReadOnlyCollection<HierarchyNodeView>
        {
            public ParentCollection()
              : base((IList<HierarchyNodeView>)new List<HierarchyNodeView>())
            {
            }

            public void Add(HierarchyNodeView node)
            {
                ValidationHelper.IsNotNull(node);
                this.Items.Add(node);
            }
        }
    }
}
