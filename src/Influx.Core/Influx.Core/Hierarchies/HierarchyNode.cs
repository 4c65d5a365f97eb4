/*
 * A mutable tree node carrying an id, name, order, category, selectable flag, child nodes and
 * extra time series. Children live in a private ReadOnlyCollection subclass whose Add writes to
 * the wrapped list. Outside code therefore sees a read-only view, and only AddChild can grow the
 * list. AddChild refuses once LockHierarchyNodes has been called on this node. FirstOrDefault
 * searches the subtree depth first, parent before children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Hierarchies
{
    public class HierarchyNode
    {
        private Guid id;
        private LocalizableString name;
        private readonly HierarchyNode.ChildCollection children;
        private bool isLocked;

        public HierarchyNode(LocalizableString name)
          : this(name, Enumerable.Empty<HierarchyNode>())
        {
        }

        /// <summary>
        /// Chains to the name-only constructor, which assigns a fresh Guid, then overwrites it with
        /// the given id.
        /// </summary>
        public HierarchyNode(System.Guid id, LocalizableString name)
          : this(name) => this.id = id;


        /// <summary>
        /// Each entity becomes an EntityHierarchyNode child added through AddChild. The null checks
        /// here run after the chained constructor has already run.
        /// </summary>
        public HierarchyNode(LocalizableString name, IEnumerable<EntityBase> entities)
          : this(name, Enumerable.Empty<HierarchyNode>())
        {
            ValidationHelper.IsNotNull(name);
            ValidationHelper.AllItemsAreNotNull(entities);
            this.AddChildren(entities.Select<EntityBase, EntityHierarchyNode>((System.Func<EntityBase, EntityHierarchyNode>)(e => new EntityHierarchyNode(e))));
        }

        public HierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children)
        {
            ValidationHelper.IsNotNull(name);
            ValidationHelper.AllItemsAreNotNull(children);
            this.id = Guid.NewGuid();
            this.name = name;
            this.Order = 0;
            this.Category = HierarchyNodeCategory.Primary;
            // ToList copies the input, so later changes to the caller's sequence do not affect
            // this node.
            this.children = new HierarchyNode.ChildCollection(children.ToList<HierarchyNode>());
            this.AdditionalTimeSeries = new List<ITimeSeriesBase>();
            Selectable = true;
        }

        public bool Selectable { get; set; }

        public Guid Id
        {
            get => this.id;
            protected set => this.id = value;
        }

        public LocalizableString Name
        {
            get => this.name;
            set
            {
                ValidationHelper.IsNotNull(value);
                this.name = value;
            }
        }

        public int Order { get; set; }

        public bool HasChildren => this.children.Count != 0;

        /// <summary>
        /// Wraps the same list in a new read-only collection on each call, so the result reflects
        /// later additions but cannot be used to change them.
        /// </summary>
        public ReadOnlyCollection<HierarchyNode> Children => new ReadOnlyCollection<HierarchyNode>(this.children);

        public HierarchyNodeCategory Category { get; set; }

        public List<ITimeSeriesBase> AdditionalTimeSeries { get; private set; }

        /// <summary>
        /// Locking affects only the node it was called on; its children keep their own flags.
        /// </summary>
        public void AddChild(HierarchyNode child)
        {
            if (isLocked)
            {
                throw new InvalidOperationException(HierarchyResources.NodeLocked);
            }

            this.children.Add(child);
        }

        /// <summary>
        /// Children are added one at a time through AddChild, so the lock and null checks apply to
        /// each child. Any children added before a failure stay added.
        /// </summary>
        public void AddChildren(IEnumerable<HierarchyNode> children) => children.ForEach((Action<HierarchyNode>)(c => this.AddChild(c)));

        /// <summary>
        /// Tests this node before its children, so a matching parent wins over a matching
        /// descendant.
        /// </summary>
        public HierarchyNode FirstOrDefault(Func<HierarchyNode, bool> predicate)
        {
            ValidationHelper.IsNotNull(predicate);
            if (predicate(this))
            {
                return this;
            }
            foreach (HierarchyNode child in Children)
            {
                HierarchyNode hierarchyNode = child.FirstOrDefault(predicate);
                if (hierarchyNode != null)
                {
                    return hierarchyNode;
                }
            }
            return null;
        }

        public override string ToString() => Name.Value;

        internal void LockHierarchyNodes()
        {
            this.isLocked = true;
        }

        /// <summary>
        /// Passing the list to the base constructor keeps it as Items, which lets Add grow the
        /// collection while it still looks read-only to callers.
        /// </summary>
        private sealed class ChildCollection : ReadOnlyCollection<HierarchyNode>
        {
            public ChildCollection(IList<HierarchyNode> nodes)
              : base(nodes) => ValidationHelper.AllItemsAreNotNull(nodes);


            public void Add(HierarchyNode node)
            {
                ValidationHelper.IsNotNull(node);
                this.Items.Add(node);
            }
        }
    }
}
